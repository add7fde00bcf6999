/*
 * An inspector-filled list of product images keyed by Id. Each entry has front and back sprites
 * and a flag, true by default, for flipping the back horizontally.
 */
using UnityEngine;
using System;

public class ProductsPool : MonoBehaviour
{
    public ProductMedia[] ProductsMedia;

    [Serializable]
    public class ProductMedia
    {
        public Int32 Id;
        public Sprite GUIImage_Front;
        public Sprite GUIImage_Back;
        public Boolean IsBackFlipX = true;
    }
}
