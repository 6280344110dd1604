/*
 * Holds the values a floor-object factory reads to build a floor: border points, thickness above
 * and below, top and bottom texture scale modifiers, and the filling params of the top, bottom and
 * side surfaces. Values are set through the public setters and read only through the virtual
 * getters, which subclasses may override. The keyed constructor fills everything except the
 * texture modifiers from key infos, and takes border points from an existing floor object when one
 * is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Classe pour récupérer les params nécessaires à la fabrication d'un ScpFloorObject
[Serializable]
public class ScpFloorObjectFactoryParams : ScpMultiSurfaceMeshFactoryParams<ScpFloorObject, ScpFloorObjectKeyInfos> {

	// Propriétés de la farbrique
	public virtual List<ScpWorldPoint> GetFloorPoints() {
		// Unwraps each optional point to its world point; ConvertAll returns a new list on every
		// call, so changing it leaves floorPoints as it was.
		return floorPoints.ConvertAll(p => p.worldPoint);
	}
	public virtual float GetPositiveThickness() { return positiveThickness; }
	public virtual float GetNegativeThickness() { return negativeThickness; }
	public virtual float GetTopTextureScaleModifier() { return topTextureScaleModifier; }
	public virtual float GetBottomTextureScaleModifier() { return bottomTextureScaleModifier; }
	public virtual ScpSurfaceFillingParam GetTopFillingParam() { return topFillingParam; }
	public virtual ScpSurfaceFillingParam GetBottomFillingParam() { return bottomFillingParam; }
	public virtual ScpSurfaceFillingParam GetSideFillingParam() { return sideFillingParam; }

	// Propriétés de la factory
	public List<ScpOptionalWorldPoint> floorPoints { private get; set; } = new List<ScpOptionalWorldPoint>();
	/// <summary>
	/// These defaults come from ScpFloorObject constants; the keyed constructor overwrites both
	/// thicknesses from the key infos, while the texture modifiers stay at 1 in both constructors.
	/// </summary>
	public float positiveThickness { private get; set; } = ScpFloorObject.DEFAULT_FLOOR_POSITIVE_THICKNESS;
	public float negativeThickness { private get; set; } = ScpFloorObject.DEFAULT_FLOOR_NEGATIVE_THICKNESS;
	public float topTextureScaleModifier { private get; set; } = 1;
	public float bottomTextureScaleModifier { private get; set; } = 1;
	public ScpSurfaceFillingParam topFillingParam { private get; set; }
	public ScpSurfaceFillingParam bottomFillingParam { private get; set; }
	public ScpSurfaceFillingParam sideFillingParam { private get; set; }

	/// <summary>
	/// A utiliser lors d'une factory d'édition
	/// </summary>
	public ScpFloorObjectFactoryParams() : base() {
		// Only this constructor sets shouldRegisterEntity; the keyed constructor leaves it as the
		// base constructor set it.
		shouldCreateEntityLinkPorts = true;
		shouldRegisterEntity = true;
		allowToolOwnerOverride = true;
	}

	/// <summary>
	/// Construit les params à partir des clefs et, si fourni, d'un objet de sol existant.
	/// </summary>
	public ScpFloorObjectFactoryParams(ScpFloorObjectKeyInfos keyInfos, ScpFloorObject existingFloorObject) : base(keyInfos, existingFloorObject)  {

		shouldCreateEntityLinkPorts = true;
		allowToolOwnerOverride = true;

		floorPoints = new List<ScpOptionalWorldPoint>();
		// The key infos fix the number of points; an existing floor only supplies matching points.
		for (int i = 0; i < keyInfos.GetBorderPointsKeyInfos().Length; i++) {
			ScpWorldPointKeyInfos pointKeyInfos = keyInfos.GetBorderPointsKeyInfos()[i];
			
			ScpWorldPoint existingPoint = null;
			if (existingFloorObject != null) {
				// Points are matched by index. With 5 point keys and an existing floor of 3
				// points, points 0 to 2 get an existing point and points 3 and 4 get null, as do
				// all points when no floor is given.
				if (i < existingFloorObject.GetBorderPoints().Count) {
					existingPoint = existingFloorObject.GetBorderPoints()[i];
				}
			}
			
			floorPoints.Add(new ScpOptionalWorldPoint(pointKeyInfos, existingPoint, true));
		}

		this.positiveThickness = keyInfos.GetPositiveThickness();
		this.negativeThickness = keyInfos.GetNegativeThickness();
		// Filling params are stored as objects resolved from the IDs in the key infos, through the
		// shared library.
		ScpSurfaceFillingParamLib fillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();
		this.topFillingParam = fillingParamLib.GetSurfaceFillingParamByID(keyInfos.GetTopSurfaceFillingParamID());
		this.bottomFillingParam = fillingParamLib.GetSurfaceFillingParamByID(keyInfos.GetBottomSurfaceFillingParamID());
		this.sideFillingParam = fillingParamLib.GetSurfaceFillingParamByID(keyInfos.GetSideSurfaceFillingParamID());
	}

	public override void AssertCompareToEntity(ScpFloorObject entity) {
		base.AssertCompareToEntity(entity);
		for (int i = 0; i < GetFloorPoints().Count; i++) {
		}
	}
}
