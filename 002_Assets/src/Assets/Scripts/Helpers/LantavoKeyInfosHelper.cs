/*
 * Renumbers entity IDs across one or more key-info sets into a compact run starting at minID. It
 * collects the distinct IDs, pairs each with a new number, and hands one shared redirector to each
 * set so an ID found in several sets maps to the same value.
 */
using System.Collections.Generic;
using System.Linq;

public class EntityIDRedirectors
{
    public Dictionary<int, int> redirectors = new();

    /// <summary>
    /// IDs without an entry come back unchanged.
    /// </summary>
    public int GetRedirectedID(int id)
    {
        if (redirectors.TryGetValue(id, out int redirectedID))
        {
            return redirectedID;
        }
        return id;
    }

    public EntityIDRedirectors(List<int> previousIDs, List<int> newIDs)
    {
        // On a size mismatch the map stays empty, so every ID passes through unchanged.
        if (previousIDs.Count != newIDs.Count)
        {
            ByteCobra.Logging.Log.Error("EntityIDRedirectors: previousIDs and newIDs must have the same size");
            return;
        }

        for (int i = 0; i < previousIDs.Count; i++)
        {
            // Add throws on a repeated previous ID, so the keys passed in must be distinct.
            redirectors.Add(previousIDs[i], newIDs[i]);
        }
    }

    public EntityIDRedirectors(Dictionary<int, int> redirectors)
    {
        // Keeps the given dictionary itself, so later changes to it are seen here.
        this.redirectors = redirectors;
    }
}


public static class ScpKeyInfosHelper
{
    public static void OptimizeEntityIDs(ScpEntityKeyInfos entityKeyInfos, out int maxID, int minID = 0)
    {
        List<ScpEntityKeyInfos> entityKeyInfosList = new();
        entityKeyInfosList.Add(entityKeyInfos);
        OptimizeEntityIDs(entityKeyInfosList, out maxID, minID);
    }
    public static void OptimizeEntityIDs(List<ScpEntityKeyInfos> entityKeyInfosList, out int maxID, int minID = 0)
    {
        List<int> allIDs = new();
        foreach (var entityKeyInfos in entityKeyInfosList)
        {
            allIDs.AddRange(entityKeyInfos.GetAllEntityIDs());
        }

        // Distinct keeps first-seen order, so new numbers follow that order; it also keeps the
        // redirector's Add calls from meeting a duplicate key.
        allIDs = allIDs.Distinct().ToList();
        allIDs.Remove(-1); // remove NullID
        // Example: IDs 5, -1, 9, 5 with minID 0 give [5, 9], maxID 1, and 5→0, 9→1; -1 has no
        // entry and stays -1. With no IDs, maxID is minID - 1.
        maxID = minID + allIDs.Count() - 1;

        // map all IDs to new IDs
        List<int> newIDs = new();
        for (int i = 0; i < allIDs.Count; i++)
        {
            newIDs.Add(minID + i);
        }

        EntityIDRedirectors entityIdRedirector = new(allIDs, newIDs);

        foreach (var entityKeyInfos in entityKeyInfosList)
        {
            entityKeyInfos.ApplyEntityIDRedirector(entityIdRedirector);
        }
    }
}
