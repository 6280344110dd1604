using UnityEngine;

// Classe permettant de gérer l'instanciation des objets de sol
public class ScpFloorObjectFactory : ScpMultiSurfaceMeshFactory<ScpFloorObject, ScpFloorObjectFactoryParams, ScpFloorObjectKeyInfos> {

	/// <summary>
	/// Crée la factory à partir des params fournis.
	/// </summary>
    public ScpFloorObjectFactory(ScpFloorObjectFactoryParams factoryParams) : base(factoryParams) {}

	// Méthodes de vérification
	protected override bool AreFactoryParamsValid() {
		if (!base.AreFactoryParamsValid()) { return false; }
		return true;
	}

	// Méthodes définissant les propriétés de l'entité en cours de création à partir des propriétés des clef fournies à la factory
	protected override void SetupEntityProperties() {
		// Base setup runs first so the floor-specific values below are applied after whatever the
		// base class sets.
		base.SetupEntityProperties();
		
		// Géométrie
		createdEntity.SetBorderPoints(factoryParams.GetFloorPoints());
        // Both thicknesses come from the params, which fall back to the floor object's default
        // constants when never assigned.
        createdEntity.SetPositiveThickness(factoryParams.GetPositiveThickness(), false, true);
		createdEntity.SetNegativeThickness(factoryParams.GetNegativeThickness(), false, true);
        createdEntity.SetTopTextureScaleModifier(factoryParams.GetTopTextureScaleModifier());
        createdEntity.SetBottomTextureScaleModifier(factoryParams.GetBottomTextureScaleModifier());

		// Remplissages
		createdEntity.SetTopSurfaceFillingParam(factoryParams.GetTopFillingParam());
		// When the params come from the parameterless constructor and are never assigned, these
		// filling params, like the top one, are null.
		createdEntity.SetBottomSurfaceFillingParam(factoryParams.GetBottomFillingParam());
		createdEntity.SetSideSurfaceFillingParam(factoryParams.GetSideFillingParam());
	}

	protected override void CleanExistingEntity() {
		base.CleanExistingEntity();
	}
}
