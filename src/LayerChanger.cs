/*
 * Sets a layer on objects and all their descendants while remembering each object's previous
 * layer, so RestoreLayerRecursively can put them back and clear the record. The actor and
 * component-list overloads pass each object to the GameObject overload, which walks the hierarchy
 * with an explicit stack.
 */
using System.Collections.Generic;
using UnityEngine;

public class LayerChanger
{
    private Dictionary<GameObject, int> layerSave = new Dictionary<GameObject, int>();

    public void SetLayerRecursively(BacteriaActor actor, int layer)
    {
        foreach (var item in actor.Parts)
        {
            SetLayerRecursively(item.gameObject, layer);
        }
    }
    public void SetLayerRecursively<T>(List<T> components, int layer) where T : Component
    {
        foreach (var item in components)
        {
            SetLayerRecursively(item.gameObject, layer);
        }
    }

    public void SetLayerRecursively(GameObject root, int layer)
    {
        //Stack to record all untraversed item 
        var toTraverse = new Stack<GameObject>();
        //First elem 
        toTraverse.Push(root);

        while (toTraverse.Count > 0)
        {
            // An object already recorded, for example from a second call before a restore, makes
            // layerSave.Add throw, so set calls must alternate with RestoreLayerRecursively.
            GameObject elem = toTraverse.Pop();
            //Save standard layer
            layerSave.Add(elem, elem.layer);
            elem.layer = layer;
            //Add childs on stack
            foreach (Transform item in elem.transform)
            {
                toTraverse.Push(item.gameObject);
            }
        }
    }

    public void RestoreLayerRecursively()
    {
        foreach (var item in layerSave)
        {
            item.Key.layer = item.Value;
        }
        // Clearing lets the next set-and-restore cycle start from an empty record.
        layerSave.Clear();
    }
}
