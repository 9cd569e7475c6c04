/*
 * Keeps a reusable list of inactive copies of one prefab, hands out any inactive copy, and grows
 * the list on demand when allowed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Object pooler script.
/// </summary>
public class NewObjectPoolerScript{

    private List<GameObject> pooledObjects;
    private GameObject pooledObject;
    /// <summary>
    /// Used only by populatePooler; the constructor always replaces this default.
    /// </summary>
    private int pooledAmount = 20;
    private bool addNew = true;

    public NewObjectPoolerScript(GameObject pooledObject, int pooledAmount, bool addNew, bool populate = false)
	{
        this.addNew = addNew;
        this.pooledAmount = pooledAmount;
        this.pooledObject = pooledObject;
        
        pooledObjects = new List<GameObject>();

        if(populate)
            populatePooler();
	}

    public int PooledAmount
    {
        get
        {
            return pooledAmount;
        }
        set
        {
            pooledAmount = value;
        }
    }

    private GameObject addObject()
    {
        GameObject obj;

        obj = GameObject.Instantiate(pooledObject);
        obj.SetActive(false);
        pooledObjects.Add(obj);

        return obj;
    }

	public void populatePooler()
	{
		for(int i=0; i< pooledAmount; i++)
		{
            addObject();
		}
	}

    public GameObject GetPooledObject()
    {
        // Inactive in the hierarchy means available, so callers must activate the returned object
        // or the next call may return the same one.
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            if (!pooledObjects[i].activeInHierarchy)
            {
                return pooledObjects[i];
            }
        }
        if (addNew)
        {
            return addObject();
        }
        // With addNew false and every copy active, callers receive null.
        return null;
    }

    public void ClearPooledObject()
    {
        // Deactivating every copy returns all of them to the pool without destroying any.
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            if (pooledObjects[i].activeInHierarchy)
            {
                pooledObjects[i].SetActive(false);
            }
        }
    }	
}
