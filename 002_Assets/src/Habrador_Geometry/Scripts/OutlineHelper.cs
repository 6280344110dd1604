/*
 * Highlights scene objects in two independent ways: by placing a prefab box, sized to the object's
 * mesh bounds, as a child of the object, or by appending an outline material to the shared
 * material list of every renderer under it. Boxes are tracked in a dictionary keyed by the
 * outlined object, so each object gets at most one box and removal can find it again. The static
 * OutlineObject goes through the singleton instance and does nothing when none is found.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * Outlines obj using highlitghtning shader
 */

public class OutlineHelper : MonoBehaviour
{
	/*
	 * Singleton reference
	 */
	public static OutlineHelper GetRef()
	{
		return ScpSingletonManager.FindMBSingletonRef<OutlineHelper>(true);
	}
	/*
	 * Instance
	 */
	private Material outlineMaterial;
	/// <summary>
	/// Maps each outlined object to its box instance; an entry exists only between CreateOutlineBox
	/// and RemoveOutlineBox.
	/// </summary>
	private Dictionary<GameObject, GameObject> outlineBoxes = new Dictionary<GameObject, GameObject>();
	private static string outlineBoxPrefabPath = "Prefabs/Outline/OutlineBoxPrefab";

	private GameObject GetOutlineBox(GameObject obj)
	{
		if (obj == null)
			return null;

		if (!outlineBoxes.ContainsKey(obj))
		{
			return null;
		}
		else
		{
			return outlineBoxes[obj];
		}
	}

	private GameObject CreateOutlineBox(GameObject obj)
	{
		// Resources.Load resolves the path relative to a Resources folder, and the loaded prefab
		// is cloned so each object gets its own box.
		GameObject outlineBox = GameObject.Instantiate(
			Resources.Load<GameObject>(outlineBoxPrefabPath)
		);

		outlineBoxes.Add(obj, outlineBox);

		return outlineBox;
	}

	private void RemoveOutlineBox(GameObject obj)
	{
		GameObject outlineBox = GetOutlineBox(obj);

		if (outlineBox == null)
			return;

			
		GameObject.Destroy(outlineBox);

		// The entry is removed right away although Destroy completes later in the frame, so a
		// following call with state true builds a new box instead of finding the one being
		// destroyed.
		outlineBoxes.Remove(obj);
	}

	/*
	 * state - true for outlining, false for removing the outline
	 */
	public void BoxOutlineObject(GameObject obj, bool state)
	{
		if (obj == null)
			return;

		if (!state) 
		{
			RemoveOutlineBox(obj);
			return;
		}

		Bounds meshBounds = GeometryHelper.GetObjectMeshBounds(obj);

		GameObject outlineBox = GetOutlineBox(obj);

		if (outlineBox == null)
		{
			outlineBox = CreateOutlineBox(obj);
		}

		if (outlineBox == null)
			return;


		outlineBox.transform.position = meshBounds.center;
		// Scaling by 1.01 makes the box slightly bigger than the bounds so it surrounds the mesh:
		// bounds of 2 x 1 x 2 give a box of 2.02 x 1.01 x 2.02.
		outlineBox.transform.localScale = meshBounds.size * 1.01f;
		// Position and scale are set in world terms before parenting; SetParent keeps the world
		// transform by default, so the box stays on the bounds and afterwards moves with the
		// object.
		outlineBox.transform.SetParent(obj.transform);
					
	}
	
	
	/*
	 * Singleton outline call
	 */
	public static void OutlineObject(GameObject obj, bool state)
	{
		OutlineHelper inst = OutlineHelper.GetRef();

		if (inst != null)
		{
			inst.OutlineObject_(obj, state);
		}
	}
	
	
	public void OutlineObject_(GameObject obj, bool state)
	{
		//Find all the renderers on the game object
		Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
		
		foreach (Renderer rend in renderers)
		{
			// The returned array is a copy, so the renderer only changes when a whole new array is
			// assigned back to sharedMaterials.
			Material[] currentMaterials = rend.sharedMaterials;
			
			if (currentMaterials.Length == 0)
				continue;
			
			if (state)
			{
				//Copy the current materials into an array with one more slot
				Material[] newMaterials = new Material[currentMaterials.Length + 1];
				
				for (int i = 0; i < currentMaterials.Length; i++)
				{
					newMaterials[i] = currentMaterials[i];
				}
				
				//Set last material to be the outline material
				newMaterials[currentMaterials.Length] = outlineMaterial;
				
				//Set materials
				rend.sharedMaterials = newMaterials;
			}
			else
			{
				//Remove the outline material, which was added last
				if (currentMaterials.Length == 0)
					continue;
				
				bool outlineMaterialExist = false;
				
				for (int i = 0; i < currentMaterials.Length; i++)
				{
					// The search only decides whether to shrink the array; it does not record
					// which slot matched.
					if (currentMaterials[i] == outlineMaterial)
					{
						outlineMaterialExist = true;
						break;
					}
				}
				
				if (outlineMaterialExist)
				{
					// The final slot is dropped whichever slot matched, so [A, B, Outline] becomes
					// [A, B]; this relies on the branch above having appended the outline last.
					Material[] newMaterials = new Material[currentMaterials.Length - 1];
					
					for (int i = 0; i < newMaterials.Length; i++)
					{
						newMaterials[i] = currentMaterials[i];
					}
					
					rend.sharedMaterials = newMaterials;
				}
			}
		}
	}
}
