/*
 * Keeps one persistent instance across scene loads and rotates the screen by hand. Each frame it
 * reads the device orientation and sets Screen.orientation to match, when that orientation is
 * allowed and not already active. Awake destroys any later copy, so only the first instance's
 * settings apply.
 */
using UnityEngine;

public class StartupSettingsManager : MonoBehaviour 
{
    public bool m_iPhoneAllowKeyboardAutoRotate = false;
    public string m_FlurryAPIKey;
    // don't forget to click them in Build Settings - Player Settings
    public bool m_AllowAutoRotatePortrait = false;
    public bool m_AllowAutoRotatePortraitUpsideDown = false;
    public bool m_AllowAutoRotateLandscapeRight = true;
    public bool m_AllowAutoRotateLandscapeLeft = true;

    /// <summary>
    /// This static flag is shared by all instances. The first Awake sets it and nothing clears it,
    /// so copies in scenes loaded later are destroyed at once.
    /// </summary>
    private static bool m_Init = false;

	// Initialization
	void Start ()
    {
        // When this flag is false, Start ends with every automatic rotation turned off, which
        // leaves the manual switch in Update to change orientation.
        if( false == m_iPhoneAllowKeyboardAutoRotate )
        {
            Screen.autorotateToPortrait = m_AllowAutoRotatePortrait;
            Screen.autorotateToPortraitUpsideDown = m_AllowAutoRotatePortraitUpsideDown;
            Screen.autorotateToLandscapeRight = m_AllowAutoRotateLandscapeRight;
            Screen.autorotateToLandscapeLeft = m_AllowAutoRotateLandscapeLeft;

            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToLandscapeLeft = false;
        }
    }

    void Awake()
    {
        if( false == m_Init )
        {
            DontDestroyOnLoad( this.gameObject );
            m_Init = true;
        }
        else
        {
            // Destroying the duplicate inside Awake keeps its Start and Update from running.
            DestroyImmediate( this.gameObject );
            return;
        }
    }

    void OnApplicationPause( bool paused )
    {
    }

    void OnApplicationQuit()
    {
    }

    void Update ()
    {
        // Face-up, face-down and unknown orientations match no case, so the screen keeps its
        // current orientation when the device is laid flat.
        switch ( Input.deviceOrientation )
		{
			case DeviceOrientation.LandscapeLeft:
				if ( m_AllowAutoRotateLandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeLeft )
					Screen.orientation = ScreenOrientation.LandscapeLeft;
				break;
			case DeviceOrientation.LandscapeRight:
				if ( m_AllowAutoRotateLandscapeRight && Screen.orientation != ScreenOrientation.LandscapeRight )
					Screen.orientation = ScreenOrientation.LandscapeRight;
				break;
			case DeviceOrientation.Portrait:
				if ( m_AllowAutoRotatePortrait && Screen.orientation != ScreenOrientation.Portrait )
					Screen.orientation = ScreenOrientation.Portrait;
				break;
			case DeviceOrientation.PortraitUpsideDown:
				if ( m_AllowAutoRotatePortraitUpsideDown && Screen.orientation != ScreenOrientation.PortraitUpsideDown )
					Screen.orientation = ScreenOrientation.PortraitUpsideDown;
				break;
		}
	}
}
