/*
 * On Awake, assigns render queues from m_queues to this renderer's materials by index. Only the
 * first min(material count, queue count) materials are changed.
 */
using UnityEngine;

[AddComponentMenu("Rendering/SetRenderQueue")]
[ExecuteInEditMode]
public class SetRenderQueue : MonoBehaviour
{
    [SerializeField]
    protected int[] m_queues = new int[]{2020};

    protected void Awake()
    {
        Material[] materials = GetComponent<Renderer>().materials;

        for (int i = 0; i < materials.Length && i < m_queues.Length; ++i)
            materials[i].renderQueue = m_queues[i];
    }
}
