/*
 * Inspector-editable layout: groups of product joints, each group its own array, plus the shelf
 * ids.
 */
using UnityEngine;

public class ProductPlace : MonoBehaviour
{
    [System.Serializable]
    public class ProductJoint
    {
        public Transform Joint;
    }

    [System.Serializable]
    public class ProductJoints
    {
        public ProductJoint[] Joints;
    }

    public ProductJoints[] Joints;

    [Space(10)]
    public ProductShelvesIds ProductIds;
}
