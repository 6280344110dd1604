/*
 * Keeps a static registry of entities keyed by integer ID and hands out new IDs. Callers pass IDs
 * relative to a current offset, which lookup, removal, update and booking add before touching the
 * dictionary, so the same relative ID can map to a different stored key once the offset changes.
 * GetNextID returns IDs that already include the offset. maxID tracks the highest key booked or
 * registered, and Reset returns every piece of state to its start value.
 */
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using Unity.VisualScripting;
using UnityEngine;

public static class ScpEntityManager
{
	/// <summary>
	/// Keys are stored with the offset already applied; an ID of -1 never reaches this dictionary
	/// from GetEntity or RemoveEntity, which treat it as no entity.
	/// </summary>
	static Dictionary<int, IScpEntity> entities = new Dictionary<int, IScpEntity>();
	static Queue<int> emptyIDs = new Queue<int>();
	static int maxID = -1;
	static int currentEntityIDOffset = 0;

	public static List<IScpEntity> GetEntities() => new List<IScpEntity>(entities.Values);
	public static List<T> GetEntitiesOfType<T>() where T : IScpEntity => entities.Values.OfType<T>().ToList();

	public static IScpEntity GetEntity(int id)
	{
		if (id == -1)
			return null;
		id += GetCurrentEntityIDOffset();
		if (!entities.ContainsKey(id))
			return null;
		return entities[id];
	}

	public static bool RemoveEntity(int id)
	{
		if (id == -1)
			return false;
		id += GetCurrentEntityIDOffset();
		if (entities.ContainsKey(id))
		{
			entities.Remove(id);
			return true;
		}
		return false;
	}

	public static bool SetEntity(int id, IScpEntity entity)
	{
		id += GetCurrentEntityIDOffset();
		if (!entities.ContainsKey(id))
		{
			Log.Warning("Trying to set an entity with an id not in use : " + id);
			return false;
		}
		entities[id] = entity;
		return true;
	}

	public static int GetMaxID() => maxID;

	// Used in deserialization to book existing ids before registring entities to be sure new entities won't have already used ids
	public static bool BookIDs(List<int> ids)
	{
		foreach (var id in ids)
			if (!BookID(id))
				return false;
		return true;
	}

	public static bool BookID(int id)
	{
		id += GetCurrentEntityIDOffset();
		if (entities.ContainsKey(id))
		{
			Log.Warning("Trying to book an id already in use : " + id);
			return false;
		}
		maxID = Mathf.Max(maxID, id);
		return true;
	}

	public static int GetCurrentEntityIDOffset() => currentEntityIDOffset;

	public static void SetCurrentEntityIDOffset(int newOffset)
	{
		if (newOffset < 0)
			return;
		currentEntityIDOffset = newOffset;
	}

	public static void Reset()
	{
		entities.Clear();
		emptyIDs.Clear();
		maxID = -1;
		SetCurrentEntityIDOffset(0);
		Log.Debug("Reset entity manager");
	}

	public static int GetNextID()
	{
		while (emptyIDs.Count > 0)
		{
			var id = emptyIDs.Dequeue();
			if (!entities.ContainsKey(id))
				return id;
		}

		// Once the offset passes maxID, numbering restarts at the offset: with offset 1000 and
		// maxID 50 this returns 1000, then 1001 on the next call.
		if (maxID < GetCurrentEntityIDOffset())
			maxID = currentEntityIDOffset;
		else
			maxID++;
		return maxID;
	}

	public static bool RegisterEntity(IScpEntity entity)
	{
		if (entity == null)
			return false;
		
		// Check if we are updating the entity
		if (entities.ContainsKey(entity.GetEntityID()))
			return SetEntity(entity.GetEntityID(), entity);
		
		// An ID of -1 asks for a fresh ID, which GetNextID returns with the offset already in it;
		// any other ID is relative, so ID 5 under offset 1000 is stored as 1005 and later found by
		// GetEntity(5).
		if (entity.GetEntityID() == -1)
			entity.SetEntityID(GetNextID());
		else
			entity.SetEntityID(entity.GetEntityID() + GetCurrentEntityIDOffset());
		
		if (entities.ContainsKey(entity.GetEntityID()))
		{
			Log.Error("Trying to register an entity with an id already in use : " + entity.GetEntityID(), true);
			return false;
		}
		entities.Add(entity.GetEntityID(), entity);
		UpdateMaxID(entity.GetEntityID());
		return true;
	}

	public static void UpdateMaxID(int newID)
	{
		if (newID <= maxID)
			return;
		
		maxID = newID;
	}
}
