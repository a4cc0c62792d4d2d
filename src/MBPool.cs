using System;
using System.Collections.Generic;
using UnityEngine;

public class MBPool<T> where T : MonoBehaviour
{
    // given transform will be the parent of objects created
    private Transform _poolTransform;
    private T _poolablePrefab;
    private List<T> _objectsList;
    // active object hashset to speed up eligability check
    private HashSet<T> _activeObjectsHashSet;
    // always starts from the first item in the list instead of looping through list for efficiency
    private int _activeIndex;

    public MBPool(Transform poolTransform, GameObject prefab, int initialCapacity)
    {
        _poolTransform = poolTransform;
        _poolablePrefab = prefab.GetComponent<T>();
        _objectsList = new List<T>();
        _activeObjectsHashSet = new HashSet<T>();

        for (int i = 0; i < initialCapacity; i++)
        {
            CreateObject(i);
        }

        _activeIndex = 0;
    }

    public T GetObjectFromPool()
    {
        // loop back to zero when last item is returned again or set it to
        // next item
        if (++_activeIndex >= _objectsList.Count)
        {
            _activeIndex = 0;
        }

        // if hashset indicates active object inside objects list
        // then create a new object
        if (_objectsList.Count == 0 || _activeObjectsHashSet.Contains(_objectsList[_activeIndex]))
        {
            // Inserting at the cursor shifts the active object one slot forward, so the new
            // inactive object takes its place and the pool grows by one.
            CreateObject(_activeIndex);
        }

        T returningObject = _objectsList[_activeIndex];
        returningObject.gameObject.SetActive(true);
        _activeObjectsHashSet.Add(returningObject);

        return returningObject;
    }

    void CreateObject(int indexToInsert)
    {
        // instantiate a new object
        T newObject = UnityEngine.Object.Instantiate(_poolablePrefab, _poolTransform);
        newObject = newObject.GetComponent<T>();
        // The count is read before insertion, so a pool of three names its next object with suffix
        // 3.
        newObject.name = "Poolable" + typeof(T).ToString() + _objectsList.Count;

        // reset the object transform
        ResetObjectTransform(newObject);

        // set gameobject to inactive
        newObject.gameObject.SetActive(false);

        // insert new object into list
        _objectsList.Insert(indexToInsert, newObject);
    }

    public void ReturnObjectToPool(T obj)
    {
        // set object active status to false
        obj.gameObject.SetActive(false);

        // put the object back to pool
        obj.transform.parent = _poolTransform;

        // reset object transform
        ResetObjectTransform(obj);

        // remove object from active hashset
        _activeObjectsHashSet.Remove(obj);
    }

    void ResetObjectTransform(T obj)
    {
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        // Scale comes from the prefab rather than one, so a prefab built at scale 2 keeps scale 2
        // after reuse.
        obj.transform.localScale = _poolablePrefab.transform.localScale;
    }
}
