/*
 * Builds a tube mesh with a square cross-section along a chain of joint transforms and rebuilds
 * its vertices every frame, so the tube follows the joints as physics moves them. Start may first
 * lay the joints out evenly between the first joint and an end point. InitiateRope then builds the
 * vertices, the triangles and the per-joint corner directions once. Each Update pins the last
 * joint to the end point if one is set, then RegenerateRope turns the stored corner directions by
 * how far each joint's rope axis has moved since the last frame. Random impulses on the joints can
 * also make the rope swing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Rope : MonoBehaviour
{
    /// <summary>
    /// Chooses which joint axis runs along the rope. UP uses the joint's up, with its forward as
    /// the first corner direction; FORWARD uses forward with up; RIGHT uses right with up.
    /// </summary>
    public enum JointForwardType
    {
        FORWARD,
        UP,
        RIGHT
    }


    /// <summary>
    /// Four corners around each joint give a square cross-section. Each row of _vertexDirs holds
    /// one extra entry for the corner at 360 degrees.
    /// </summary>
    private const int _circleVertsCount = 4;


    [SerializeField] private float _radius;
    [SerializeField] private Transform[] _joints;
    [SerializeField] private JointForwardType _jointForwardType;
    [SerializeField] private Transform _endPoint_T;

    [SerializeField] private bool _isAutomated;     // do ONLY start 4 development? -> RESET joints position


    private Mesh _mesh;

    private MeshFilter _meshFilter;
    private MeshRenderer _renderer;

    private Vector3[] _verts;
    private int[] _inds;


    // vars 4 generovani verts

    private Vector3 _jointPos_1;
    private Vector3 _jointPos_2;

    private Vector3 _part_Forward_1;
    private Vector3 _part_Up_1;

    private Vector3 _part_Forward_2;
    private Vector3 _part_Up_2;

    private Vector3 _tPos;  // temporary var

    private Matrix4x4 _rotMatrix_1;
    private Matrix4x4 _rotMatrix_2;

    private Vector3 _circleVert_1_1;
    private Vector3 _circleVert_2_1;
    private Vector3 _circleVert_2_2;
    private Vector3 _circleVert_1_2;


    private GameObject _go;



    private Rigidbody[] _rbodies;           // cache RBs of joints for Random add forces

    [Header("Random Swing")]
    [SerializeField] private bool _isSwinging;

    [SerializeField] private float _swingTime_Min = 1.0f;
    [SerializeField] private float _swingTime_Max = 5f;
    [SerializeField] private float _swingForce_Min = 1.0f;
    [SerializeField] private float _swingForce_Max = 5f;
    private float _curSwingTime;
    private float _curSwingForce;
    private float _swingT;




    /// <summary>
    /// Per joint, the world-space directions from the joint's centre to each corner of the
    /// cross-section; entry 4 repeats entry 0 at 360 degrees.
    /// </summary>
    private Vector3[][] _vertexDirs;

    /// <summary>
    /// The rope axis each joint had at the last build, so the next frame can work out how far it
    /// has turned.
    /// </summary>
    private Vector3[] _prevForwardDirs;
    /// <summary>
    /// Scratch space for one segment's 16 corner directions, kept in the same order as that
    /// segment's vertices.
    /// </summary>
    private Vector3[] _prevVertexDirs;  // generated 1x per 1 Update()

    /// <summary>
    /// Set at the end of InitiateRope. Update does nothing until then, which covers the frame Start
    /// spends waiting.
    /// </summary>
    private bool _isInitiated;



    void Awake()
    {
        _mesh = new Mesh();
        _meshFilter = GetComponent<MeshFilter>();
        _renderer = GetComponent<MeshRenderer>();

        _verts = new Vector3[(_joints.Length - 1) * 2 * 5 * 2];     // *20 verts for 1 part => 1 cylinder => 20 verts
        _prevVertexDirs = new Vector3[20];

        _inds = new int[60 * (_joints.Length - 1) * 2];

        _meshFilter.mesh = _mesh;

        _rbodies = new Rigidbody[_joints.Length];
        for (int i = 0; i < _joints.Length; i++)
            _rbodies[i] = _joints[i].GetComponent<Rigidbody>();

        if (_isSwinging)
        {
            _curSwingTime = UnityEngine.Random.Range(_swingTime_Min, _swingTime_Max);
            _curSwingForce = UnityEngine.Random.Range(_swingForce_Min, _swingForce_Max);
        }
    }

    IEnumerator Start()
    {
        if (_isAutomated)   // reset joints pos
        {
            // cache
            Vector3 startPos = _joints[0].position;
            // The target end is read before the joints are disabled: the end point if one is set,
            // otherwise the last joint's current position.
            Vector3 endPos = _endPoint_T == null ? _joints[_joints.Length - 1].position : _endPoint_T.position;

            // disable joints
            for (int i = 0; i < _joints.Length; i++)
            {
                // _go is reused as a temporary holder for each joint in turn.
                _go = _joints[i].gameObject;
                _go.SetActive(false);
            }

            yield return new WaitForEndOfFrame();   // nice wait for disable JointDrive and do auto pos setting

            // reset pos
            for (int i = 0; i < _joints.Length; i++)
            {
                // Joints are spaced evenly from start to end; with five joints, joint 2 sits
                // halfway. At least two joints are needed, because the fraction divides by the
                // count minus one.
                _joints[i].position = Vector3.Lerp(startPos, endPos, i / (float)(_joints.Length - 1));

                _go = _joints[i].gameObject;
                _go.SetActive(true);
            }

            this.InitiateRope();
        }
        else                // do not touch pos
        {
            this.InitiateRope();
        }
    }

    void Update()
    {
        if (_isInitiated)
        {
            // Pinning the end first means this frame's mesh uses the pinned position.
            this.UpdateEndPoint();
            this.RegenerateRope();

            if (_isSwinging)
                this.OnSwing();
        }
    }

    private void OnSwing()
    {
        // Impulses come at random intervals between _swingTime_Min and _swingTime_Max seconds;
        // subtracting 1 keeps the overshoot.
        _swingT += Time.deltaTime / _curSwingTime;

        if (_swingT >= 1f)
        {
            _swingT -= 1f;

            // Integer Random.Range excludes its upper bound, so any joint from the first to the
            // last can be pushed, each along its own right axis.
            int randJoint = UnityEngine.Random.Range(0, _joints.Length);
            _rbodies[randJoint].AddForce(_joints[randJoint].right * _curSwingForce, ForceMode.Impulse);

            _curSwingTime = UnityEngine.Random.Range(_swingTime_Min, _swingTime_Max);
            _curSwingForce = UnityEngine.Random.Range(_swingForce_Min, _swingForce_Max);
        }
    }

    private void UpdateEndPoint()
    {
        if (_endPoint_T != null)
            _joints[_joints.Length - 1].position = _endPoint_T.position;
    }

    private void InitiateRope()
    {
        _vertexDirs = new Vector3[_joints.Length][];
        _prevForwardDirs = new Vector3[_joints.Length];

        for (int i = 0; i < _vertexDirs.Length; i++)
        {
            _vertexDirs[i] = new Vector3[_circleVertsCount + 1];
        }

        int ii = 0;
        int jj = 0;

        for (int i = 0; i < _joints.Length - 1; i++)
        {
            // set part positions
            if (i == 0)
                _jointPos_1 = _joints[i].localPosition;
            else
                _jointPos_1 = _jointPos_2;

            // Each segment reuses the previous segment's second joint as its first, so each
            // joint's position and axes are read once per pass. Positions are local to each
            // joint's parent and go into the mesh unchanged.
            _jointPos_2 = _joints[i + 1].localPosition;

            // set draining directions
            if (_jointForwardType == JointForwardType.UP)
            {
                // The first joint's axes are read only for segment 0; later segments carry them
                // over from the previous segment's second joint.
                if (i == 0)
                    _part_Forward_1 = _joints[i].up;
                else
                    _part_Forward_1 = _part_Forward_2;

                if (i == 0)
                    _part_Up_1 = _joints[i].forward;
                else
                    _part_Up_1 = _part_Up_2;

                _part_Forward_2 = _joints[i + 1].up;
                _part_Up_2 = _joints[i + 1].forward;
            }
            else if (_jointForwardType == JointForwardType.FORWARD)
            {
                if (i == 0)
                    _part_Forward_1 = _joints[i].forward;
                else
                    _part_Forward_1 = _part_Forward_2;

                if (i == 0)
                    _part_Up_1 = _joints[i].up;
                else
                    _part_Up_1 = _part_Up_2;

                _part_Forward_2 = _joints[i + 1].forward;
                _part_Up_2 = _joints[i + 1].up;
            }
            else if (_jointForwardType == JointForwardType.RIGHT)
            {
                if (i == 0)
                    _part_Forward_1 = _joints[i].right;
                else
                    _part_Forward_1 = _part_Forward_2;

                if (i == 0)
                    _part_Up_1 = _joints[i].up;
                else
                    _part_Up_1 = _part_Up_2;

                _part_Forward_2 = _joints[i + 1].right;
                _part_Up_2 = _joints[i + 1].up;
            }

            // Quad j spans angles j/4 and (j+1)/4 of a full turn about the rope axis. The last
            // quad's upper edge therefore reaches 360 degrees, which points the same way as 0, and
            // is stored in entry 4.
            for (int j = 0; j < _circleVertsCount; j++)
            {
                // 'j * 90f' for SQR! -> '360f' for circle
                _vertexDirs[i][j] = Quaternion.AngleAxis(j / (float)_circleVertsCount * 360f, _part_Forward_1) * _part_Up_1;     // dir of 1st vert
                _vertexDirs[i + 1][j] = Quaternion.AngleAxis(j / (float)_circleVertsCount * 360f, _part_Forward_2) * _part_Up_2;     // dir of 2nd vert

                _vertexDirs[i + 1][j + 1] = Quaternion.AngleAxis((j + 1) / (float)_circleVertsCount * 360f, _part_Forward_2) * _part_Up_2;     // dir of 3rd vert
                _vertexDirs[i][j + 1] = Quaternion.AngleAxis((j + 1) / (float)_circleVertsCount * 360f, _part_Forward_1) * _part_Up_1;     // dir of 4th vert

                // verts
                _verts[ii] = _jointPos_1 + _vertexDirs[i][j] * _radius;
                // Each quad gets its own four vertices, so neighbouring faces share no vertices.
                _verts[ii + 1] = _jointPos_2 + _vertexDirs[i + 1][j] * _radius;
                _verts[ii + 2] = _jointPos_2 + _vertexDirs[i + 1][j + 1] * _radius;
                _verts[ii + 3] = _jointPos_1 + _vertexDirs[i][j + 1] * _radius;

                // 2 triangles per quad
                _inds[jj] = ii;
                // The triangles (a, b, c) and (d, a, c) split the quad along its a–c diagonal with
                // the same winding.
                _inds[jj + 1] = ii + 1;
                _inds[jj + 2] = ii + 2;

                _inds[jj + 3] = ii + 3;
                _inds[jj + 4] = ii;
                _inds[jj + 5] = ii + 2;

                ii += 4;    // 4 verts 4 quad
                jj += 6;    // 2 triangles -> 6 inds
            }

            // These axes become the reference that the first RegenerateRope call rotates from.
            _prevForwardDirs[i] = _part_Forward_1;
            _prevForwardDirs[i + 1] = _part_Forward_2;
        }

        _mesh.vertices = _verts;
        // Triangles are set only here; regeneration moves the vertices but keeps the same layout
        // and count.
        _mesh.triangles = _inds;

        _isInitiated = true;
    }

    /// <summary>
    /// Rotates the stored corner directions by the shortest rotation that takes each joint's
    /// previous rope axis to its current one, then rebuilds the vertex positions from them. Because
    /// of this, a joint spinning about its own rope axis does not spin the cross-section; only
    /// bending of the axis carries over.
    /// </summary>
    private void RegenerateRope()
    {
        int ii = 0;
        int jj = 0;


        for (int i = 0; i < _joints.Length - 1; i++)
        {
            // set part positions
            if (i == 0)
                _jointPos_1 = _joints[i].localPosition;
            else
                _jointPos_1 = _jointPos_2;

            _jointPos_2 = _joints[i + 1].localPosition;

            // set draining directions
            if (_jointForwardType == JointForwardType.UP)
            {
                if (i == 0)
                    _part_Forward_1 = _joints[i].up;
                else
                    _part_Forward_1 = _part_Forward_2;

                if (i == 0)
                    _part_Up_1 = _joints[i].forward;
                else
                    _part_Up_1 = _part_Up_2;

                _part_Forward_2 = _joints[i + 1].up;
                _part_Up_2 = _joints[i + 1].forward;
            }
            else if (_jointForwardType == JointForwardType.FORWARD)
            {
                if (i == 0)
                    _part_Forward_1 = _joints[i].forward;
                else
                    _part_Forward_1 = _part_Forward_2;

                if (i == 0)
                    _part_Up_1 = _joints[i].up;
                else
                    _part_Up_1 = _part_Up_2;

                _part_Forward_2 = _joints[i + 1].forward;
                _part_Up_2 = _joints[i + 1].up;
            }
            else if (_jointForwardType == JointForwardType.RIGHT)
            {
                if (i == 0)
                    _part_Forward_1 = _joints[i].right;
                else
                    _part_Forward_1 = _part_Forward_2;

                if (i == 0)
                    _part_Up_1 = _joints[i].up;
                else
                    _part_Up_1 = _part_Up_2;

                _part_Forward_2 = _joints[i + 1].right;
                _part_Up_2 = _joints[i + 1].up;
            }

            // Each joint's rotation is computed once: segment i's second joint is segment i + 1's
            // first, so its matrix is carried over.
            if (i == 0)
                _rotMatrix_1 = Matrix4x4.Rotate(Quaternion.FromToRotation(_prevForwardDirs[i], _part_Forward_1));
            else
                _rotMatrix_1 = _rotMatrix_2;

            _rotMatrix_2 = Matrix4x4.Rotate(Quaternion.FromToRotation(_prevForwardDirs[i + 1], _part_Forward_2));

            // The scratch array holds one segment at a time, so its index restarts for each
            // segment.
            jj = 0;     // cache _prevVertexDirs[ii]

            for (int j = 0; j < _circleVertsCount; j++)
            {
                // get new vertex DIRECTIONS
                if (i == 0)    // 1st calculation - no data in '_prevVertexDirs'
                {
                    // A rotation-only matrix applied with MultiplyPoint3x4 just rotates the
                    // direction, because there is no translation to add.
                    _prevVertexDirs[jj] = _rotMatrix_1.MultiplyPoint3x4(_vertexDirs[i][j]);
                    _prevVertexDirs[jj + 1] = _rotMatrix_2.MultiplyPoint3x4(_vertexDirs[i + 1][j]);
                    _prevVertexDirs[jj + 2] = _rotMatrix_2.MultiplyPoint3x4(_vertexDirs[i + 1][j + 1]);
                    _prevVertexDirs[jj + 3] = _rotMatrix_1.MultiplyPoint3x4(_vertexDirs[i][j + 1]);
                }
                else
                {
                    // These slots still hold the previous segment's values for the same quad, and
                    // that segment's second-joint corners are this segment's first-joint corners.
                    // They must be copied before slots jj + 1 and jj + 2 are overwritten.
                    _prevVertexDirs[jj] = _prevVertexDirs[jj + 1];      // doesnt need to be recalculated!
                    _prevVertexDirs[jj + 3] = _prevVertexDirs[jj + 2];  // doesnt need to be recalculated!

                    _prevVertexDirs[jj + 1] = _rotMatrix_2.MultiplyPoint3x4(_vertexDirs[i + 1][j]);
                    _prevVertexDirs[jj + 2] = _rotMatrix_2.MultiplyPoint3x4(_vertexDirs[i + 1][j + 1]);
                }

                // Each vertex is its joint's position plus the unit corner direction scaled by the
                // radius, written field by field into the array element.
                _verts[ii].x = _jointPos_1.x + _prevVertexDirs[jj].x * _radius;
                _verts[ii].y = _jointPos_1.y + _prevVertexDirs[jj].y * _radius;
                _verts[ii].z = _jointPos_1.z + _prevVertexDirs[jj].z * _radius;

                _verts[ii + 1].x = _jointPos_2.x + _prevVertexDirs[jj + 1].x * _radius;
                _verts[ii + 1].y = _jointPos_2.y + _prevVertexDirs[jj + 1].y * _radius;
                _verts[ii + 1].z = _jointPos_2.z + _prevVertexDirs[jj + 1].z * _radius;

                _verts[ii + 2].x = _jointPos_2.x + _prevVertexDirs[jj + 2].x * _radius;
                _verts[ii + 2].y = _jointPos_2.y + _prevVertexDirs[jj + 2].y * _radius;
                _verts[ii + 2].z = _jointPos_2.z + _prevVertexDirs[jj + 2].z * _radius;

                _verts[ii + 3].x = _jointPos_1.x + _prevVertexDirs[jj + 3].x * _radius;
                _verts[ii + 3].y = _jointPos_1.y + _prevVertexDirs[jj + 3].y * _radius;
                _verts[ii + 3].z = _jointPos_1.z + _prevVertexDirs[jj + 3].z * _radius;

                ii += 4;    // 4 verts 4 quad
                jj += 4;    // 4 verts 4 quad
            }

            // The rotated directions replace the stored ones, so the next frame starts from them.
            // The first joint is written only by segment 0; every later joint is written by the
            // segment that ends at it.
            for (int j = 0; j < _circleVertsCount; j++)
            {
                if (i == 0)
                {
                    _vertexDirs[i][j] = _prevVertexDirs[j * 4];
                    _vertexDirs[i][j + 1] = _prevVertexDirs[j * 4 + 3];
                }
                _vertexDirs[i + 1][j] = _prevVertexDirs[j * 4 + 1];
                _vertexDirs[i + 1][j + 1] = _prevVertexDirs[j * 4 + 2];
            }

            // The saved forwards and _vertexDirs both move every frame, so later frames
            // rotate the current directions by only the change since the last frame.
            _prevForwardDirs[i] = _part_Forward_1;
            _prevForwardDirs[i + 1] = _part_Forward_2;
        }


        // Only the positions are uploaded; the triangle list from InitiateRope still applies.
        _mesh.vertices = _verts;
    }
}
