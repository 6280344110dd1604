using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Builds every sub-element of a composite design under one size box and keeps a list of each kind
/// so they can be renamed, reseeded, exported as key infos, and deleted together.
/// </summary>
public class ScpCompositeDesignInstance : ScpMBEntity
{
	private ScpCompositeDesignTool compositeDesignTool;

	[SerializeField]
	private ScpCompositeDesignKeyInfos compositeDesign;
	
	// composite design generation seed used to make random values repeatable generation into random values
	private int generationSeed;

	// default local size
	private Vector3 _defaulLocalSize = Vector3.one;

	// a reference to each of them so we can delete them
	private List<ScpCompositeSegment> subSegments = new List<ScpCompositeSegment>();
	private List<ScpDesignSpawner> subDesignSpawners = new List<ScpDesignSpawner>();
	private List<ScpSimpleColumn> subSimpleColumns = new List<ScpSimpleColumn>();
	private List<ScpLinkedColumn> subLinkedColumns = new List<ScpLinkedColumn>();
	private List<ScpChainedColumn> subChainedColumns = new List<ScpChainedColumn>();
	private List<ScpSurfaceObject> subSurfaceObjects = new List<ScpSurfaceObject>();

	// root element of composite design = size box
	[SerializeField]
	private ScpSizeBox sizeBox = null;

	
	
	// --- G/S ---
	
	// composite design
	public ScpCompositeDesignKeyInfos GetCompositeDesign() { return compositeDesign; }
	public void SetCompositeDesign(ScpCompositeDesignKeyInfos compositeDesign)
	{
		this.compositeDesign = compositeDesign;
		HasBeenInitialized();
	}
	
	// default local size
	public Vector3 GetDefaultLocalSize() { return _defaulLocalSize; }
	/// <summary>
	/// The sub-elements are rescaled from this size when Initialize runs, so a later change would
	/// not reach them. That is why it throws once initialized.
	/// </summary>
	public void SetDefaultLocalSize(Vector3 newDefaultLocalSize)
	{
		if (HasBeenInitialized())
			throw new Exception("Cannot set the default local size after the entity has been initialized");
		_defaulLocalSize = newDefaultLocalSize;
	}

	// we need to change name of children too
	public override void SetEntityName(string newEntityName)
	{
		// Child names are built from each child's index in its list, so removing a child shifts
		// the names of the ones after it until this is called again.
		base.SetEntityName(newEntityName);
		
		// -> size box
		sizeBox?.SetEntityName(GetEntityName() + "_SizeBox");
		
		// -> sub segments
		for (int i = 0; i < subSegments.Count; i++)
			subSegments[i].SetEntityName(GetEntityName() + "_CompositeSegment" + i);
		
		// -> sub design spawners
		for (int i = 0; i < subDesignSpawners.Count; i++)
			subDesignSpawners[i].SetEntityName(GetEntityName() + "_DesignSpawner" + i);
		
		// -> sub simple columns
		for (int i = 0; i < subSimpleColumns.Count; i++)
			subSimpleColumns[i].SetEntityName(GetEntityName() + "_SimpleColumn" + i);
		
		// -> sub linked columns
		for (int i = 0; i < subLinkedColumns.Count; i++)
			subLinkedColumns[i].SetEntityName(GetEntityName() + "_LinkedColumn" + i);

		// -> sub chained columns
		for (int i = 0; i < subChainedColumns.Count; i++) 
			subChainedColumns[i].SetEntityName(GetEntityName() + "_ChainedColumn" + i);
		
		// -> sub surface objects
		for (int i = 0; i < subSurfaceObjects.Count; i++)
			subSurfaceObjects[i].SetEntityName(GetEntityName() + "_SurfaceObject" + i);
	}

	// --- Composite Design Repeatable Generation API ---
	
	// get/set generation seed
	public int GetGenerationSeed() { return generationSeed; }
	/// <summary>
	/// Only -1 means "pick a random seed", giving 0 to 999999 because the int overload excludes its
	/// maximum. Other negative values are kept as they are.
	/// </summary>
	public void SetGenerationSeed(int newGenerationSeed)
	{
		// negative value process
		if (newGenerationSeed == -1)
			newGenerationSeed = Random.Range(0, 1000000);
		
		// set the generation seed
		generationSeed = newGenerationSeed;
		
		// if the design has not been initialized yet, don't do anything else
		// it's useless because if has been initialized is false, then the sizebox is null anyway so the rest of the function would do nothing
		if (!HasBeenInitialized())
			return;
		
		// set the generation seed on all the sub-elements
		
		// -> sub design spawners (composite spawner)
		foreach(ScpDesignSpawner spawner in subDesignSpawners)
			spawner.SetGenerationSeed(newGenerationSeed);
		
		// -> sub simple columns
		foreach(ScpSimpleColumn column in subSimpleColumns)
			column.SetGenerationSeed(newGenerationSeed);
		
		// -> sub linked columns
		foreach(ScpLinkedColumn column in subLinkedColumns)
			column.SetGenerationSeed(newGenerationSeed);

		// -> sub chained columns
		foreach (ScpChainedColumn column in subChainedColumns)
			column.SetGenerationSeed(newGenerationSeed);
		
		// -> sub surface objects
		foreach(ScpSurfaceObject surfaceObject in subSurfaceObjects)
			surfaceObject.SetGenerationSeed(newGenerationSeed);
	}
	
	// --- Size box centric API ---

	// size box
	public ScpSizeBox GetSizeBox() { return sizeBox; }
	
	// get the size
	public Vector3 GetCurrentSize() { return sizeBox.GetCurrentWorldSize(); }
	/// <summary>
	/// Before Initialize, sizeBox is null: these setters then do nothing, while the getters above
	/// would throw.
	/// </summary>
	public void SetCurrentLocalSize(Vector3 newLocalSize) { sizeBox?.SetCurrentLocalSize(newLocalSize); }
	public void SetCurrentWorldSize(Vector3 newWorldSize) { sizeBox?.SetCurrentWorldSize(newWorldSize); }
	public void SetCurrentWorldRotation(Quaternion newWorldRotation) { sizeBox?.SetCurrentWorldRotation(newWorldRotation); }

	// get the center
	public Vector3 GetCurrentCenter() { return sizeBox.GetBoxWorldCenter(); }
	public void SetCurrentWorldCenter(Vector3 newCenter) { sizeBox?.SetCurrentWorldCenter(newCenter); }
	
	// get size box key infos
	public ScpSizeBoxKeyInfos GetSizeBoxKeyInfos() { return sizeBox.GetKeyInfos() as ScpSizeBoxKeyInfos; }
	

	// get default rescale factor
	public Vector3 GetDefaultRescaleFactor()
	{
		// default local size
		Vector3 defaultRescaleFactor = _defaulLocalSize;
		
		// test if we can get a composite design
		if (compositeDesign != null)
		{
			// divide default size by composite design size
			Vector3 originalSize = compositeDesign.GetSizeBoxKeyInfos().GetBoxSize();
			if (originalSize.x == 0 || originalSize.y == 0 || originalSize.z == 0)
				return defaultRescaleFactor;
			// the saved key infos are already divided by it (ScpCompositeDesignKeyInfos.Create normalises them by the box): the default size is the factor
		}

		// The result is always the default local size. For example, a default size of (2, 2, 2)
		// gives a factor of (2, 2, 2), with or without a design.
		return defaultRescaleFactor;
	}

	// --- key infos generation ---
	
	// entity link
	public ScpEntityLink2KeyInfos[] GetAllEntityLink2KeyInfos()
 	{
 		// A link between two sub-elements can be returned by both holders, hence the Distinct
 		// below, which uses the links' default equality.
 		List<ScpEntityLink2> allLinks = new List<ScpEntityLink2>();
 		foreach (ScpCompositeSegment segment in subSegments) 
	 		allLinks.AddRange(segment.GetEntityLinksAsHolder());
 		foreach (ScpDesignSpawner spawner in subDesignSpawners) 
	 		allLinks.AddRange(spawner.GetEntityLinksAsHolder());
 		foreach (ScpSimpleColumn column in subSimpleColumns) 
	 		allLinks.AddRange(column.GetEntityLinksAsHolder());
 		foreach (ScpLinkedColumn column in subLinkedColumns) 
	 		allLinks.AddRange(column.GetEntityLinksAsHolder());
 		foreach (ScpChainedColumn column in subChainedColumns) 
	 		allLinks.AddRange(column.GetEntityLinksAsHolder());
 		foreach (ScpSurfaceObject surfaceObject in subSurfaceObjects) 
	 		allLinks.AddRange(surfaceObject.GetEntityLinksAsHolder());
 		
 		// we want unique values
		allLinks = allLinks.Distinct().ToList();
 		
 		// convert all entity links to key infos
	 	ScpEntityLink2KeyInfos[] keyInfos = new ScpEntityLink2KeyInfos[allLinks.Count];
		for (int i = 0; i < allLinks.Count; i++)
			keyInfos[i] = allLinks[i].GetKeyInfos() as ScpEntityLink2KeyInfos;
		
 		// Links whose key infos are not ScpEntityLink2KeyInfos become null in the cast and are
 		// dropped here. The other key-info getters keep such nulls in their arrays.
 		keyInfos = keyInfos.Where(e => e != null).ToArray();
 		return keyInfos;
 	}
	
	// composite segment
	public List<ScpCompositeSegment> GetSubSegments() { return subSegments; }
	/// <summary>
	/// Every segment must return ScpCompositeSegmentKeyInfos, since Rescale is called without a
	/// null check.
	/// </summary>
	public ScpCompositeSegmentKeyInfos[] GetSubSegmentsKeyInfos(Vector3 rescaleFactor)
	{
		// convert all sub segments to key infos
		ScpCompositeSegmentKeyInfos[] keyInfos = new ScpCompositeSegmentKeyInfos[subSegments.Count];
		for (int i = 0; i < subSegments.Count; i++) 
		{
			keyInfos[i] = subSegments[i].GetKeyInfos() as ScpCompositeSegmentKeyInfos;
			keyInfos[i].Rescale(rescaleFactor);
		}
		return keyInfos;
	}
	
	// add and remove sub segment
	public void AddSubSegment(ScpCompositeSegment segment) 
	{
		// The Contains check stops duplicates, but parenting is reapplied on every call. sizeBox
		// must already exist, so call this only after Initialize.
		if (!subSegments.Contains(segment))
			subSegments.Add(segment);
		segment.SetParentEntity(sizeBox);
		segment.GetPointA().SetTransformOriginMBEntity(sizeBox);
		segment.GetPointB().SetTransformOriginMBEntity(sizeBox);
	}
	public void RemoveSubSegment(ScpCompositeSegment segment)
	{
		if (subSegments.Contains(segment))
			subSegments.Remove(segment);
	}

	// design spawner
	public List<ScpDesignSpawner> GetSubDesignSpawners() { return subDesignSpawners; }
	
	// get only item spawners
	public List<ScpDesignItemSpawner> GetSubDesignItemSpawners()
	{
		List<ScpDesignItemSpawner> subDesignItemSpawners = new List<ScpDesignItemSpawner>();
		foreach (ScpDesignSpawner spawner in subDesignSpawners)
		{
			ScpDesignItemSpawner itemSpawner = spawner as ScpDesignItemSpawner;
			if (itemSpawner != null)
				subDesignItemSpawners.Add(itemSpawner);
		}
		return subDesignItemSpawners;
	}
	
	// get only composite spawners
	public List<ScpCompositeDesignSpawner> GetSubCompositeDesignSpawners()
	{
		List<ScpCompositeDesignSpawner> subCompositeSpawners = new List<ScpCompositeDesignSpawner>();
		foreach (ScpDesignSpawner spawner in subDesignSpawners)
		{
			ScpCompositeDesignSpawner compositeSpawner = spawner as ScpCompositeDesignSpawner;
			if (compositeSpawner != null)
				subCompositeSpawners.Add(compositeSpawner);
		}
		return subCompositeSpawners;
	}
	
	// get design spawners key infos
	public ScpDesignSpawnerKeyInfos[] GetSubDesignSpawnersKeyInfos(Vector3 rescaleFactor)
	{
		// convert all design spawners to key infos
		ScpDesignSpawnerKeyInfos[] keyInfos = new ScpDesignSpawnerKeyInfos[subDesignSpawners.Count];
		for (int i = 0; i < subDesignSpawners.Count; i++)
		{
			keyInfos[i] = subDesignSpawners[i].GetKeyInfos() as ScpDesignSpawnerKeyInfos;
			keyInfos[i]?.GetOriginAnchorKeyInfos()?.Rescale(rescaleFactor);
			keyInfos[i]?.GetMainSegmentKeyInfos()?.Rescale(rescaleFactor);
		}
		return keyInfos;
	}
	
	// add and remove design spawner
	public void AddSubDesignSpawner(ScpDesignSpawner spawner)
	{
		if (!subDesignSpawners.Contains(spawner))
			subDesignSpawners.Add(spawner);
		spawner.SetParentEntity(sizeBox);
		// Only MAIN_SEGMENT and ORIGIN_ANCHOR spawners get their points tied to the size box. Any
		// other type is only parented.
		if (spawner.GetSpawnerType() == EDesignSpawnerType.MAIN_SEGMENT)
		{
			spawner.GetMainSegment().GetPointA().SetTransformOriginMBEntity(sizeBox);
			spawner.GetMainSegment().GetPointB().SetTransformOriginMBEntity(sizeBox);
		}
		else if (spawner.GetSpawnerType() == EDesignSpawnerType.ORIGIN_ANCHOR)
			spawner.GetOriginAnchor().SetTransformOriginMBEntity(sizeBox);
	}
	public void RemoveSubDesignSpawner(ScpDesignSpawner spawner)
	{
		if (subDesignSpawners.Contains(spawner))
			subDesignSpawners.Remove(spawner);
	}

	// simple column
	public List<ScpSimpleColumn> GetSubSimpleColumns() { return subSimpleColumns; }
	public ScpSimpleColumnKeyInfos[] GetSubSimpleColumnsKeyInfos(Vector3 rescaleFactor)
	{
		// convert all columns to key infos
		ScpSimpleColumnKeyInfos[] keyInfos = new ScpSimpleColumnKeyInfos[subSimpleColumns.Count];
		for (int i = 0; i < subSimpleColumns.Count; i++)
		{
			keyInfos[i] = subSimpleColumns[i].GetKeyInfos() as ScpSimpleColumnKeyInfos;
			// Only a null cast is guarded. A column whose main segment key infos are null would
			// throw here.
			keyInfos[i]?.GetMainSegmentKeyInfos().Rescale(rescaleFactor);
		}
		return keyInfos;
	}
	
	// add and remove sub simple column
	public void AddSubSimpleColumn(ScpSimpleColumn simpleColumn)
	{
		if (!subSimpleColumns.Contains(simpleColumn))
			subSimpleColumns.Add(simpleColumn);
		simpleColumn.SetParentEntity(sizeBox);
		simpleColumn.GetMainSegment().GetPointA().SetTransformOriginMBEntity(sizeBox);
		simpleColumn.GetMainSegment().GetPointB().SetTransformOriginMBEntity(sizeBox);
	}
	public void RemoveSubSimpleColumn(ScpSimpleColumn simpleColumn)
	{
		if (subSimpleColumns.Contains(simpleColumn))
			subSimpleColumns.Remove(simpleColumn);
	}
	
	// linked column
	public List<ScpLinkedColumn> GetSubLinkedColumns() { return subLinkedColumns; }
	/// <summary>
	/// Linked and chained columns are not rescaled and carry no size-box parenting in their Add
	/// methods.
	/// </summary>
	public ScpLinkedColumnKeyInfos[] GetSubLinkedColumnsKeyInfos()
	{
		// convert all columns to key infos
		ScpLinkedColumnKeyInfos[] keyInfos = new ScpLinkedColumnKeyInfos[subLinkedColumns.Count];
		for (int i = 0; i < subLinkedColumns.Count; i++) 
			keyInfos[i] = subLinkedColumns[i].GetKeyInfos() as ScpLinkedColumnKeyInfos;
		return keyInfos;
	}
	
	// add and remove sub linked column
	public void AddSubLinkedColumn(ScpLinkedColumn linkedColumn)
	{
		if (!subLinkedColumns.Contains(linkedColumn))
			subLinkedColumns.Add(linkedColumn);
	}
	public void RemoveSubLinkedColumn(ScpLinkedColumn linkedColumn)
	{
		if (subLinkedColumns.Contains(linkedColumn))
			subLinkedColumns.Remove(linkedColumn);
	}
	
	// chained column
	public List<ScpChainedColumn> GetSubChainedColumns() { return subChainedColumns; }
	public ScpChainedColumnKeyInfos[] GetSubChainedColumnsKeyInfos()
	{
		// convert all columns to key infos
		ScpChainedColumnKeyInfos[] keyInfos = new ScpChainedColumnKeyInfos[subChainedColumns.Count];
		for (int i = 0; i < subChainedColumns.Count; i++) 
			keyInfos[i] = subChainedColumns[i].GetKeyInfos() as ScpChainedColumnKeyInfos;
		return keyInfos;
	}
	
	// add and remove sub chained column
	public void AddSubChainedColumn(ScpChainedColumn chainedColumn)
	{
		if (!subChainedColumns.Contains(chainedColumn))
			subChainedColumns.Add(chainedColumn);
	}
	public void RemoveSubChainedColumn(ScpChainedColumn chainedColumn)
	{
		if (subChainedColumns.Contains(chainedColumn))
			subChainedColumns.Remove(chainedColumn);
	}
	
	// surface object
	public List<ScpSurfaceObject> GetSubSurfaceObjects() { return subSurfaceObjects; }
	public ScpSurfaceObjectKeyInfos[] GetSubSurfaceObjectsKeyInfos(Vector3 rescaleFactor)
	{
		// convert all surface objects to key infos
		ScpSurfaceObjectKeyInfos[] keyInfos = new ScpSurfaceObjectKeyInfos[subSurfaceObjects.Count];
		for (int i = 0; i < subSurfaceObjects.Count; i++)
		{
			keyInfos[i] = subSurfaceObjects[i].GetKeyInfos() as ScpSurfaceObjectKeyInfos;
			keyInfos[i]?.Rescale(rescaleFactor);
		}
		return keyInfos;
	}
	
	// add and remove sub surface object
	public void AddSubSurfaceObject(ScpSurfaceObject surfaceObject)
	{
		if (!subSurfaceObjects.Contains(surfaceObject))
			subSurfaceObjects.Add(surfaceObject);
		surfaceObject.SetParentEntity(sizeBox);
		surfaceObject.GetBorderPoints().ForEach((p) => p.SetTransformOriginMBEntity(sizeBox));
	}
	public void RemoveSubSurfaceObject(ScpSurfaceObject surfaceObject)
	{
		if (subSurfaceObjects.Contains(surfaceObject))
			subSurfaceObjects.Remove(surfaceObject);
	}
	
	// --- implement usable virtual functions ---
	public override EToolName GetToolName() { return EToolName.COMPOSITE_DESIGN; }
	
	// --- icon ---
	// get class name for the hierarchy icon
	public override string GetHierarchyIconClassName() { return "none"; }

	// --- static constructor instance ---
	
	// create a new composite design instance empty
	public static ScpCompositeDesignInstance CreateEmpty(IScpEntity parentEntity = null)
	{
		// This overload defaults to a local size of one, while the Create overloads below default
		// to two.
		return CreateEmpty(Vector3.one, parentEntity);
	}
	public static ScpCompositeDesignInstance CreateEmpty(Vector3 defaultLocalSize, IScpEntity parentEntity = null)
	{
		// get and compute new composite design info
		ScpCompositeDesignLib compositeDesignLib = ScpLibManager.GetCompositeDesignLib();
		// define values
		ScpCompositeDesignKeyInfos newCompositeInfos = ScpCompositeDesignKeyInfos.Create(
			null, 
			-1, 
			compositeDesignLib.GetNextID(),
			"test",
			"test",
			new List<int>(),
			0,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null);
		// create the instance
		return Create(null, newCompositeInfos, defaultLocalSize, parentEntity, null, -1, false);
	}
	
	// create from composite design ID
	public static ScpCompositeDesignInstance Create(ScpCompositeDesignInstance existingCompositeDesignInstance, int compositeDesignID, IScpEntity parentEntity, ScpTool toolOwner, int newEntityID = -1, bool shouldRegisterEntity = false)
	{
		return Create(existingCompositeDesignInstance, compositeDesignID, 2f * Vector3.one, parentEntity, toolOwner, newEntityID, shouldRegisterEntity);
	}
	public static ScpCompositeDesignInstance Create(ScpCompositeDesignInstance existingCompositeDesignInstance, int compositeDesignID, Vector3 localSize, IScpEntity parentEntity, ScpTool toolOwner, int newEntityID = -1, bool shouldRegisterEntity = false)
	{
		// get composite design
		ScpCompositeDesignKeyInfos compositeDesign = ScpLibManager.GetCompositeDesignLib()?.GetCompositeDesignByID(compositeDesignID);
		// The result is null when the library is missing or the ID is unknown, so callers must
		// check it.
		if (compositeDesign == null)
		{
			Log.Error("NO COMPOSITE DESIGN WITH ID " + compositeDesignID + " found ", true);
			return null;
		}

		// call
		return Create(existingCompositeDesignInstance, compositeDesign, localSize, parentEntity, toolOwner, newEntityID, shouldRegisterEntity);
	}
	
	// create from composite design info
	public static ScpCompositeDesignInstance Create(ScpCompositeDesignInstance existingCompositeDesignInstance, ScpCompositeDesignKeyInfos compositeDesign, IScpEntity parentEntity, ScpTool toolOwner, int newEntityID = -1, bool shouldRegisterEntity = false)
	{
		return Create(existingCompositeDesignInstance, compositeDesign, 2f * Vector3.one, parentEntity, toolOwner, newEntityID, shouldRegisterEntity);
	}
	public static ScpCompositeDesignInstance Create(ScpCompositeDesignInstance existingCompositeDesignInstance, ScpCompositeDesignKeyInfos compositeDesign, Vector3 localSize, IScpEntity parentEntity, ScpTool toolOwner, int newEntityID = -1, bool shouldRegisterEntity = false)
	{
		// The design is wrapped in the optional holder. According to the params class, a null
		// passed this way does not raise the exception that assigning null directly would.
		return new ScpCompositeDesignInstanceFactory(new ScpCompositeDesignInstanceFactoryParams()
		{
			existingEntity = existingCompositeDesignInstance,
			entityID = newEntityID,
			shouldRegisterEntity = shouldRegisterEntity,
			parentEntity = parentEntity,
			toolOwner = toolOwner,
			optionalCompositeDesign = new ScpOptionalCompositeDesignKeyInfos(compositeDesign),
			defaultLocalSize = localSize
		}).CreateEntity();
	}

	// set properties
	public void SetProperties(IScpEntity parentEntity, ScpCompositeDesignKeyInfos compositeDesign, Vector3 localSize, ScpTool toolOwner, string newEntityName = "")
	{
		// set composite design
		this.compositeDesign = compositeDesign;
		
		// set default local size
		_defaulLocalSize = localSize;

		// call base
		SetProperties(parentEntity, newEntityName, toolOwner);
	}
	
	// --- Initialization ---
	// initialization to make it valid
	public override void Initialize()
	{
		// reset local transform
		transform.localPosition = Vector3.zero;
		// The transform is reset first because the size box is created at transform.position in
		// SetupSizeBox.
		transform.localRotation = Quaternion.identity;
		
		// --- optimize entity IDs ---
		int nextEntityID = ScpEntityManager.GetNextID();

		int idOffsetCount;
		// The design's entity IDs are remapped from the next free ID before any sub-element is
		// created from those key infos. Booking them next stops GetNextID from handing them out
		// again.
		ScpKeyInfosHelper.OptimizeEntityIDs(compositeDesign, out idOffsetCount, nextEntityID);

		// we need to book all these IDs to prevent other entities using it
		ScpEntityManager.BookIDs(compositeDesign.GetAllEntityIDs().Distinct().ToList());
		
		// --- setup ---
		SetupSizeBox();
		// The size box must come first, since sub-elements are parented to it and spawners read
		// its local size.
		SetupSubElements();

		// --- instant correction ---
		sizeBox?.InstantModify();
		
		// call base
		base.Initialize();
	}

	// initialize gizmo
	public ScpCompositeDesignInstanceGizmo InitializeGizmo(ScpTool tool, ScpCompositeDesignVisualParams compositeDesignVisualParams, EGizmoMode gizmoMode)
	{
		// in case there is already a gizmo reuse it
		ScpCompositeDesignInstanceGizmo gizmo = ScpCompositeDesignInstanceGizmo.Create(
			GetGizmo() as ScpCompositeDesignInstanceGizmo,
			tool, 
			transform, 
			this,
			gizmoMode,
			compositeDesignVisualParams);
		// Passing the current gizmo to Create lets it be reused instead of duplicated.
		SetGizmo(gizmo);
		
		// return the new gizmo
		return gizmo;
	}
	
	// --- deletion ---
	
	// destroy the gameobject and the referenced object on whom the design is based
	public override void Delete()
	{
		// destroy all subcomponents first
		
		// -> segments
		foreach (ScpCompositeSegment segment in subSegments)
			segment?.Delete();
		
		// -> design spawners
		foreach (ScpDesignSpawner spawner in subDesignSpawners)
			spawner.Delete();
		
		// -> simple columns
		foreach (ScpSimpleColumn column in subSimpleColumns)
			column.Delete();
		
		// -> linked columns
		foreach (ScpLinkedColumn column in subLinkedColumns)
			column.Delete();

		// -> chained columns
		foreach (ScpChainedColumn column in subChainedColumns) 
			column.Delete();

		// -> surface object
		foreach (ScpSurfaceObject surfaceObject in subSurfaceObjects)
			surfaceObject.Delete();
		
		// -> delete size box (children will be deleted because they are children for unity object hierarchy)
		sizeBox.Delete();

		// call base
		base.Delete();
	}
	
	// --- Initialization private functions ---
	
	// setup size box
	private void SetupSizeBox()
	{
		// The existing sizeBox is passed in so that a second Initialize reuses it.
		sizeBox = ScpSizeBox.Create(sizeBox,
			this,
			transform.position, 
			_defaulLocalSize,
			compositeDesign.GetSizeBoxKeyInfos(),
			true);
		sizeBox.SetParentEntity(this);
		// Link ports are created before the sub-elements, so they already exist when
		// LoadSavedEntityLinks runs.
		sizeBox.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
	}
	
	// setup sub elements
	private void SetupSubElements()
	{
		SetupSubSegments();						// -> sub segments
		SetupSubDesignSpawners();				// -> sub design spawners
		SetupSubSimpleColumns();				// -> sub simple columns
		SetupSubSurfaceObjects();				// -> sub surface object
		// Links are loaded after the elements they can join are created. Linked and chained
		// columns are built only after the links exist.
		LoadSavedEntityLinks();					// -> entity links

		// Keep these two after LoadSavedEntityLinks.
		SetupSubLinkedColumns();				// -> sub linked columns
		SetupSubChainedColumns();				// -> sub chained columns
	}
	private void SetupSubSegments()
	{
		// test key infos
		if (compositeDesign == null)
			return;
		
		// get segments
		ScpCompositeSegmentKeyInfos[] segmentsKeyInfos = compositeDesign.GetSubSegmentsKeyInfos();
		if (segmentsKeyInfos == null || segmentsKeyInfos.Length == 0)
			return;
		
		// generate segments
		for (int i = 0; i < segmentsKeyInfos.Length; i++)
		{
			// inject parent entity ID and generation based on the size box local size
			ScpCompositeSegmentKeyInfos keyInfos = segmentsKeyInfos[i];
			keyInfos.GetPointAKeyInfos().SetParentEntityID(GetEntityID());
			// The parent ID and the rescale are applied to the key infos before the instance is
			// created from them.
			keyInfos.Rescale(GetDefaultRescaleFactor());

			// generate the segment
			ScpCompositeSegment segment = keyInfos.CreateEntityInstance(null) as ScpCompositeSegment;
			if (segment != null)
				subSegments.Add(segment);
		}
	}
	private void SetupSubDesignSpawners()
	{
		// test key infos
		if (compositeDesign == null)
			return;
		
		// get design spawners
		ScpDesignSpawnerKeyInfos[] spawnersKeyInfos = compositeDesign.GetDesignSpawnersKeyInfos();
		if (spawnersKeyInfos == null || spawnersKeyInfos.Length == 0)
			return;
		
		// generate design spawners
		for (int i = 0; i < spawnersKeyInfos.Length; i++)
		{
			// inject parent entity ID and generation based on the size box local size if necessary
			ScpDesignSpawnerKeyInfos keyInfos = spawnersKeyInfos[i];
			Scp3DSegmentKeyInfos mainSegmentKeyInfos = keyInfos.GetMainSegmentKeyInfos();
			// A spawner with real main-segment data uses the default rescale factor. Any other
			// spawner must have an origin anchor, which is scaled by the size box's current local
			// size.
			if (mainSegmentKeyInfos != null && !mainSegmentKeyInfos.GetIsKeyInfoNull())
				mainSegmentKeyInfos.SetRescaleFactor(GetDefaultRescaleFactor());
			else // normal position & local composite application
				keyInfos.GetOriginAnchorKeyInfos().SetRescaleFactor(sizeBox.GetCurrentLocalSize());

			// generate the design spawner
			ScpDesignSpawner spawner = keyInfos.CreateEntityInstance(null) as ScpDesignSpawner;
			if (spawner != null)
				subDesignSpawners.Add(spawner);
		}
	}
	private void SetupSubLinkedColumns()
	{
		// test key infos
		if (compositeDesign == null)
			return;
		
		// get linked columns
		ScpLinkedColumnKeyInfos[] linkedColumnsKeyInfos = compositeDesign.GetLinkedColumnsKeyInfos();
		if (linkedColumnsKeyInfos == null || linkedColumnsKeyInfos.Length == 0)
			return;

		// generate linked columns
		for (int i = 0; i < linkedColumnsKeyInfos.Length; i++)
		{
			// generate the linked column
			ScpLinkedColumnKeyInfos keyInfos = linkedColumnsKeyInfos[i];
			ScpLinkedColumn linkedColumn = keyInfos.CreateEntityInstance(null) as ScpLinkedColumn;
			if (linkedColumn != null)
				subLinkedColumns.Add(linkedColumn);
		}
	}
	private void SetupSubChainedColumns()
	{
		// test key infos
		if (compositeDesign == null)
			return;
		
		// get chained columns
		ScpChainedColumnKeyInfos[] linkedColumnsKeyInfos = compositeDesign.GetChainedColumnsKeyInfos();
		if (linkedColumnsKeyInfos == null || linkedColumnsKeyInfos.Length == 0)
			return;
		
		// generate chained columns
		for (int i = 0; i < linkedColumnsKeyInfos.Length; i++)
		{
			// create chained column
			ScpChainedColumnKeyInfos keyInfos = linkedColumnsKeyInfos[i];
			// An empty chained column, with this instance as parent and owner, is passed to be
			// filled. If creation fails, it is deleted so no empty entity stays behind.
			ScpChainedColumn cc = ScpChainedColumn.CreateEmpty(this, this);
			
			// create the entity itself
			ScpChainedColumn chainedColumn = keyInfos.CreateEntityInstance(cc) as ScpChainedColumn;
			if (chainedColumn != null)
				subChainedColumns.Add(chainedColumn);
			// else delete the chained column entity
			else
				cc.Delete();
		}
	}
	private void SetupSubSimpleColumns()
	{
		// test key infos
		if (compositeDesign == null)
			return;
		
		// get simple columns
		ScpSimpleColumnKeyInfos[] simpleColumnsKeyInfos = compositeDesign.GetSimpleColumnsKeyInfos();
		if (simpleColumnsKeyInfos == null || simpleColumnsKeyInfos.Length == 0)
			return;
		
		// generate simple columns
		for (int i = 0; i < simpleColumnsKeyInfos.Length; i++)
		{
			// inject parent entity ID and generation based on the size box local size
			ScpSimpleColumnKeyInfos keyInfos = simpleColumnsKeyInfos[i];
			keyInfos.GetMainSegmentKeyInfos().SetRescaleFactor(GetDefaultRescaleFactor());

			// generate the simple column
			ScpSimpleColumn simpleColumn = keyInfos.CreateEntityInstance(null) as ScpSimpleColumn;
			if (simpleColumn != null)
				subSimpleColumns.Add(simpleColumn);
		}
	}
	private void SetupSubSurfaceObjects()
	{
		// test key infos
		if (compositeDesign == null)
			return;
		
		// get surface objects
		ScpSurfaceObjectKeyInfos[] surfaceObjectsKeyInfos = compositeDesign.GetSurfaceObjectsKeyInfos();
		if (surfaceObjectsKeyInfos == null || surfaceObjectsKeyInfos.Length == 0)
			return;
		
		// generate surface objects
		for (int i = 0; i < surfaceObjectsKeyInfos.Length; i++)
		{
			// inject parent entity ID and generation based on the size box local size
			ScpSurfaceObjectKeyInfos keyInfos = surfaceObjectsKeyInfos[i];
			keyInfos.SetRescaleFactor(GetDefaultRescaleFactor());

			// generate the surface object
			ScpSurfaceObject surfaceObject = keyInfos.CreateEntityInstance(null) as ScpSurfaceObject;
			if (surfaceObject != null)
			{
				// Mesh generation is turned on only for surface objects that were created
				// successfully.
				surfaceObject.SetShouldGenerateMeshOnObject(true);
				subSurfaceObjects.Add(surfaceObject);	
			}
		}
	}
	
	// load saved entity links and generate them
	private void LoadSavedEntityLinks()
	{
		// retrieve composite design and get all entity link
		if (compositeDesign == null)
			return;
		// Links are not stored in any list here. They are read back later through each holder's
		// GetEntityLinksAsHolder.
		ScpEntityLink2KeyInfos[] allSavedLinks = compositeDesign.GetAllEntityLink2KeyInfos();

		// if no links exit
		if (allSavedLinks == null || allSavedLinks.Length == 0)
			return;

		// for each of them
		for (int i = 0; i < allSavedLinks.Length; i++)
		{
			ScpEntityLink2KeyInfos keyInfos = allSavedLinks[i];
			// A failed link is only logged, and loading continues with the remaining links.
			if (!(keyInfos.CreateEntityInstance(null) is ScpEntityLink2))
				ScpLog.Warning("Composite design instance sub link creation failed (null) " + keyInfos.GetDescription(),
					LogCategories.COMPOSITE_DESIGN);
		}
	}
	
	// --- Edition ---
	public void Select()
	{
		
	}
	
	public void Unselect()
	{
		
	}

	public void SaveInstanceToCompositeDesign()
	{
		// Builds new key infos from the current children, with the previous design passed in. The
		// comment in GetDefaultRescaleFactor says these are normalised by the box.
		compositeDesign = ScpCompositeDesignKeyInfos.Create(compositeDesign, this);
	}
	
	// --- Utils ---
	
	public override string GetDefaultEntityName()
	{
		// For example, entity ID 42 gives "CompositeDesignInstance42".
		return "CompositeDesignInstance" + GetEntityID();
	}

	// get linked entities concerned by entity modification on its position or scale
	public override List<IScpEntity> GetModificationDependantEntities()
	{
		List<IScpEntity> modifEntity = new List<IScpEntity>();
		// Only the size box depends on this instance's moves, and the list is empty before
		// Initialize.
		if (sizeBox != null)
			modifEntity.Add(sizeBox);
		return modifEntity;
	}
}
