using UnityEngine;

/// <summary>
/// Classe factory des etages d'un batiment personnalisable pour les menus locaux et distants, 
/// editables en temps réel lors d'une session distante avec des clients et un editeur distant/local.<br/>
/// Se créé par instanciation de la classe puis appel de CreateEntity() (factory pattern).
/// </summary>
public class ScpBuildingFloorFactory : ScpMBEntityFactory<ScpBuildingFloor, ScpBuildingFloorFactoryParams, ScpBuildingFloorKeyInfos>
{
    /// <summary>
    /// Constructeur de la classe.
    /// </summary>
    /// <param name="factoryParams">Paramètres de création de l'étage de bâtiment.</param>
    public ScpBuildingFloorFactory(ScpBuildingFloorFactoryParams factoryParams) : base(factoryParams)
    {

    }

    /// <summary>
    /// Vérifie si les paramètres pour la création d'instance sont valides.
    /// </summary>
    /// <returns>True si les paramètres sont valides, false sinon.</returns>
    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Setup properties of the entity.
    /// </summary>
    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();

        createdEntity.SetWalls(factoryParams.GetWalls());
        createdEntity.SetSurfaceOpenings(factoryParams.GetSurfaceOpenings());
        createdEntity.SetFloorObjects(factoryParams.GetFloorObjects());
        createdEntity.SetStairs(factoryParams.GetStairs());
        createdEntity.SetRoofs(factoryParams.GetRoofs());
        createdEntity.SetFreeColumns(factoryParams.GetFreeColumns());
        createdEntity.SetPropsInstances(factoryParams.GetPropsInstances());
        // Floor height is copied as given. A params object built with the default constructor and
        // no height leaves it at 0.
        createdEntity.SetFloorHeight(factoryParams.GetFloorHeight());
    }

    /// <summary>
    /// Clean the preexisting entity if it exists.
    /// </summary>
    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
