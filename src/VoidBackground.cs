/*
 * Animates a background that follows the player's head rotation. A void plane's material gets
 * three hue-cycling colours and three 8x8 Perlin noise alpha textures sampled over the plane's
 * world area and scrolled in time. A pooled flock of sky birds is laid out in random clusters and
 * respawned after each flight while the bird parent is active. Update and the Show methods rely on
 * Init having created the textures, birds and cached GameObjects.
 */
using UnityEngine;

public class VoidBackground : MonoBehaviour
{
	#region Constants
	private const string	_cameraDirName  = "_CameraDir";

	private const string	_voidColor1_Name  = "_Color1";
	private const string	_voidColor2_Name  = "_Color2";
	private const string	_voidColor3_Name  = "_Color3";

	private const string	_perlinTex1_Name = "_PerlinTex1";
	private const string	_perlinTex2_Name = "_PerlinTex2";
	private const string	_perlinTex3_Name = "_PerlinTex3";

	/// <summary>
	/// Pool size; each round activates between 5 and 14 birds.
	/// </summary>
	private const int		_birdSkyCount = 15;
	/// <summary>
	/// Seconds per flight before the formation is rebuilt.
	/// </summary>
	private const float	_birdSkyFlyTime = 60f;
	private const float	_minBirdSkyDist = 0.5f;
	private const float	_maxBirdSkyDist = 1.5f;

	private const float	_voidColorTime = 10f;

	/// <summary>
	/// Side of each noise texture, 8 x 8 = 64 texels.
	/// </summary>
	private const int	_perlinTexSize = 8;
	#endregion

	#region Variables

	[SerializeField]
	#region player header
	private Transform	_player_Head_T;
	#endregion
	#region joint header
	[SerializeField]
	private Transform	_joint;
	#endregion
	#region camera header
	[SerializeField]
	private Transform	_camera;
	#endregion
	#region Clouds header
	[Header("Clouds")]
	[SerializeField]
	private GameObject	_cloudsGO;
	[SerializeField]
	private GameObject	_cloudsRoofGO;
	#endregion
	#region Sky Birds header
	[Header("Sky Birds")]
	[SerializeField]
	private GameObject	_birdSkyPrefab;
	[SerializeField]
	private Transform	_birdSkyParent;
	GameObject			_birdSkyParentGO;
	BirdSky[]			_skyBirds;
	float				_skyBirdT = 0f;
	#endregion
	#region Void header
	[Header("Void")]
	#region plane
	[SerializeField]
	private Transform	_plane;
	[SerializeField]
	private float		_planeWidth;
	#endregion

	#region void
	[SerializeField]
	private Material	_voidMat;
	GameObject			_voidGO;

	[SerializeField]
	private Color		_voidColor_1;
	/// <summary>
	/// HSV forms of the serialized colours; only the hue is animated.
	/// </summary>
	ColorHSV			_voidHSV_1;
	[SerializeField]
	private Color		_voidColor_2;
	ColorHSV			_voidHSV_2;
	[SerializeField]
	private Color		_voidColor_3;
	ColorHSV			_voidHSV_3;
	/// <summary>
	/// Hue offset from 0 to 1, wrapping once every _voidColorTime seconds.
	/// </summary>
	float				_voidT;
	#endregion

	#region perlin
	[SerializeField]
	private float		_perlinCellSize;
	[SerializeField]
	private float		_perlinScrollSpeed;
	[SerializeField]
	private float		_perlinOffset;

	Texture2D			_perlin1_Tex = default(Texture2D);
	Texture2D			_perlin2_Tex = default(Texture2D);
	Texture2D			_perlin3_Tex = default(Texture2D);
	/// <summary>
	/// Shared buffer for all three textures; only alpha is written, so RGB stays 0 from
	/// Color.clear.
	/// </summary>
	Color[]				_perlinPixels;
	#endregion

	#region cache
	Vector3		_planePos =
	new Vector3();
	Vector3		_planeRight =
	new Vector3();
	Vector3		_planeUp =
	new Vector3();
	Vector3		_perlinPos =
	new Vector3();

	float		_planePosX = 0f;
	float		_planePosY = 0f;
	float		_planePosZ = 0f;
	float		_planeRightX = 0f;
	float		_planeRightY = 0f;
	float		_planeRightZ = 0f;
	float		_planeUpX = 0f;
	float		_planeUpY = 0f;
	float		_planeUpZ = 0f;
	float		_perlinX = 0f;
	float		_perlinY = 0f;
	float		_perlinZ = 0f;

	float		_time = 0f;
	#endregion
	#endregion
	#endregion
	#region Roof stuff header
	[Header("Skyboxes")]
	[SerializeField]
	private GameObject	_skybox_Roof;
	#endregion

	#region Methods
	#region unity handlers
	/// <summary>
	/// Textures created with new Texture2D are destroyed here explicitly.
	/// </summary>
	void OnDestroy() {
		Destroy(_perlin1_Tex);
		Destroy(_perlin2_Tex);
		Destroy(_perlin3_Tex);

		_perlin1_Tex = null;
		_perlin2_Tex = null;
		_perlin3_Tex = null;
	}
	#endregion

	#region initialize
	/// <summary>
	/// The cached GameObjects are set first because InitSkyBirds and ShowVoid use them.
	/// </summary>
	public void Init() {
		_voidGO = _plane.gameObject;
		_birdSkyParentGO = _birdSkyParent.gameObject;

		InitVoid();
		InitSkyBirds();

		// this has to be off right from the start
		ShowVoid(false);
	}

	void InitVoid() {
		// Single-channel alpha, no mipmaps, linear colour space.
		_perlin1_Tex = new Texture2D(_perlinTexSize, _perlinTexSize, TextureFormat.Alpha8, false, true);
		_perlin2_Tex = new Texture2D(_perlinTexSize, _perlinTexSize, TextureFormat.Alpha8, false, true);
		_perlin3_Tex = new Texture2D(_perlinTexSize, _perlinTexSize, TextureFormat.Alpha8, false, true);

		_perlinPixels = new Color[_perlinTexSize * _perlinTexSize];
		for(int i = 0; i < _perlinPixels.Length; i++) {
			_perlinPixels[i] = Color.clear;
		}

		Color.RGBToHSV(_voidColor_1, out _voidHSV_1.Hue, out _voidHSV_1.Saturation, out _voidHSV_1.Value);
		Color.RGBToHSV(_voidColor_2, out _voidHSV_2.Hue, out _voidHSV_2.Saturation, out _voidHSV_2.Value);
		Color.RGBToHSV(_voidColor_3, out _voidHSV_3.Hue, out _voidHSV_3.Saturation, out _voidHSV_3.Value);

		_voidMat.SetColor(_voidColor1_Name, _voidColor_1);
		_voidMat.SetColor(_voidColor2_Name, _voidColor_2);
		_voidMat.SetColor(_voidColor3_Name, _voidColor_3);
	}

	void InitSkyBirds() {
		_skyBirds = new BirdSky[_birdSkyCount];
		GameObject birdSkyGO;
		for(int i = 0; i < _skyBirds.Length; i++) {
			birdSkyGO = GameObject.Instantiate(_birdSkyPrefab, _birdSkyParent);
			_skyBirds[i] = new BirdSky(birdSkyGO);
		}

		ActivateBirds();
	}
	#endregion

	#region sky routine (almost the same as flock routine of gulls)
	void ActivateBirds() {
		// The integer Random.Range excludes 15, so the count runs 5 to 14.
		int birdsCount = Random.Range(5, _birdSkyCount);

		for(int i = 0; i < _skyBirds.Length; i++) {
			_skyBirds[i].Deactivate();
		}

		float branchY = 0f;
		float branchX = Random.Range(_minBirdSkyDist, _maxBirdSkyDist);
		int birdId = 0;
		int inSkyCluster = Random.Range(1, 4);
		if(inSkyCluster > birdsCount) {
			inSkyCluster = birdsCount;
		}
		// A random horizontal flight direction, with dirX at 90 degrees to it for sideways
		// offsets.
		Vector3 dir = Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.right;
		Vector3 dirX = Quaternion.Euler(Vector3.up * 90f) * dir;

		// Each cluster sits branchY further back along -dir, starting 50 units behind. Within a
		// cluster, birds are spaced sideways by cumulative random gaps. Only the first cluster
		// starts from a random branchX; later ones start from 0.
		while(birdId < birdsCount) {
			for(int i = 0; i < inSkyCluster; ++i) {
				branchX += Random.Range(_minBirdSkyDist, _maxBirdSkyDist);
				_skyBirds[birdId + i].Activate(-dir * 50f + -dir * branchY + dirX * branchX, dir);
			}

			birdId += inSkyCluster;

			inSkyCluster = Random.Range(1, 4);
			// Trims the last cluster to fit; with 7 birds, birdId 6 and a draw of 3, it becomes 1.
			if(birdId + inSkyCluster > birdsCount) {
				inSkyCluster = birdsCount - birdId;
			}

			branchX = 0f;
			branchY += Random.Range(_minBirdSkyDist, _maxBirdSkyDist);
		}

		_skyBirdT = 0f;
	}
	#endregion

	#region main routine
	void Update() {
		if(_birdSkyParentGO.activeSelf) {
			OnUpdateSkyBirds();
		}

		OnUpdateVoid();
	}

	void LateUpdate() {
		// LateUpdate runs after every Update, so this frame's head rotation is copied.
		_joint.eulerAngles = _player_Head_T.eulerAngles;

		_voidMat.SetVector(_cameraDirName, _camera.forward);
	}

	void OnUpdateVoid() {
		// With 10 seconds, the offset goes from 0 to 1 over 10 seconds; % 1 wraps the hue, so 0.8
		// + 0.5 gives 0.3.
		_voidT += Time.deltaTime / _voidColorTime;

		if(_voidT >= 1f) {
			_voidT -= 1f;
		}

		_voidMat.SetColor(_voidColor1_Name, Color.HSVToRGB((_voidHSV_1.Hue + _voidT) % 1f, _voidHSV_1.Saturation, _voidHSV_1.Value));
		_voidMat.SetColor(_voidColor2_Name, Color.HSVToRGB((_voidHSV_2.Hue + _voidT) % 1f, _voidHSV_2.Saturation, _voidHSV_2.Value));
		_voidMat.SetColor(_voidColor3_Name, Color.HSVToRGB((_voidHSV_3.Hue + _voidT) % 1f, _voidHSV_3.Saturation, _voidHSV_3.Value));

		GetPlaneParams();

		UpdatePerlinTex(_perlin1_Tex, _perlinOffset * 0f);
		UpdatePerlinTex(_perlin2_Tex, _perlinOffset * 1f);
		UpdatePerlinTex(_perlin3_Tex, _perlinOffset * 2f);

		_voidMat.SetTexture(_perlinTex1_Name, _perlin1_Tex);
		_voidMat.SetTexture(_perlinTex2_Name, _perlin2_Tex);
		_voidMat.SetTexture(_perlinTex3_Name, _perlin3_Tex);
	}

	/// <summary>
	/// Caches the plane's axes and its corner, found by stepping back half the width along right
	/// and along up from the centre.
	/// </summary>
	void GetPlaneParams() {
		_planeRight = _plane.right;
		_planeRightX = _planeRight.x;
		_planeRightY = _planeRight.y;
		_planeRightZ = _planeRight.z;

		_planeUp = _plane.up;
		_planeUpX = _plane.up.x;
		_planeUpY = _plane.up.y;
		_planeUpZ = _plane.up.z;

		_planePos = _plane.position - _planeRight * _planeWidth * 0.5f - _planeUp * _planeWidth * 0.5f;
		_planePosX = _planePos.x;
		_planePosY = _planePos.y;
		_planePosZ = _planePos.z;
	}

	/// <summary>
	/// Texel (i, j) samples 3D noise at corner + right*width*j/8 + up*width*i/8 divided by the cell
	/// size, scrolled toward -x and +z by time. timeOffset shifts the three textures apart in time;
	/// j = 4 is halfway across.
	/// </summary>
	void UpdatePerlinTex(Texture2D tex, float timeOffset) {
		_time = Time.time;

		for(int i = 0; i < _perlinTexSize; i++) {
			for(int j = 0; j < _perlinTexSize; j++) {
				_perlinX = (_planePosX + _planeRightX * _planeWidth * (j / (float)(_perlinTexSize)) + _planeUpX * _planeWidth * (i / (float)(_perlinTexSize))) / _perlinCellSize - (_time + timeOffset) * _perlinScrollSpeed;
				_perlinY = (_planePosY + _planeRightY * _planeWidth * (j / (float)(_perlinTexSize)) + _planeUpY * _planeWidth * (i / (float)(_perlinTexSize))) / _perlinCellSize;
				_perlinZ = (_planePosZ + _planeRightZ * _planeWidth * (j / (float)(_perlinTexSize)) + _planeUpZ * _planeWidth * (i / (float)(_perlinTexSize))) / _perlinCellSize + (_time + timeOffset) * _perlinScrollSpeed;
				_perlinPixels[i * _perlinTexSize + j].a = (float)Perlin.Noise(_perlinX, _perlinY, _perlinZ);
			}
		}
		tex.SetPixels(_perlinPixels);
		// Uploads the changed pixels to the GPU.
		tex.Apply();
	}

	void OnUpdateSkyBirds() {
		_skyBirdT += Time.deltaTime / _birdSkyFlyTime;

		// The flight has ended: a new formation is built and the timer reset, skipping the bird
		// update this frame.
		if(_skyBirdT >= 1f) {
			ActivateBirds();
			return;
		}

		for(int i = 0; i < _skyBirds.Length; i++) {
			_skyBirds[i].Update(_skyBirdT);
		}
	}
	#endregion

	#region state management
	public void ShowVoid(bool state) {
		_voidGO.SetActive(state);
	}

	public void ShowClouds(bool state) {
		_cloudsGO.SetActive(state);

		// yes, sky should be active with clouds
		_birdSkyParentGO.SetActive(state);
	}

	public void ShowCloudsRoof(bool state) {
		_cloudsRoofGO.SetActive(state);
	}

	public void ShowSkyboxRoof(bool state) {
		_skybox_Roof.SetActive(state);
	}
	#endregion
	#endregion
}
