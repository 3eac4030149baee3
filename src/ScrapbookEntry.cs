/*
 * Fills a scrapbook card from a Building: its landmarkName becomes the caption and its background
 * sprite the picture. When the building has a lights sprite, an overlay is placed using the
 * building's lights rect. UpdateFields rebuilds the card whenever SetSubject is called or a
 * Refresh message reaches this object; it hides every part when there is no subject and otherwise
 * gives the card a new random tilt. Buildings that DataManager counts as destroyed at least once
 * also get DoExposureFX, which makes the frame and film opaque and restarts the tweens.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrapbookEntry : MonoBehaviour
{
    public float rotateAroundZ = 5.0f;

    public Image imageBGFrame;
    public Image imageBGFilm;
    public Image imageSubject;
    public Image imageOverlay;

    public Text textCaption;

    public GameObject subject = null;

    public TweenMain tweenBG;
    public TweenMain tweenSubject;
    public TweenMain tweenOverlay;
    public TweenMain tweenCaption;

    private Timer timerUntilFade;

    void OnEnable()
    {
        Messenger.AddListener(gameObject, MsgKeys.Refresh, OnRefresh);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, MsgKeys.Refresh, OnRefresh);
    }

    /// <summary>
    /// A Refresh message rebuilds the card from the current subject, which also rerolls the tilt.
    /// </summary>
    void OnRefresh()
    {
        UpdateFields();
    }

    public void SetSubject(GameObject newSubject, bool fade = true)
    {
        subject = newSubject;
        UpdateFields();
    }

    /// <summary>
    /// Makes the frame and film fully opaque and restarts each assigned tween from its beginning.
    /// The overlay tween runs only while the overlay object is active, and UpdateFields leaves it
    /// on only for buildings with a lights sprite.
    /// </summary>
    public void DoExposureFX()
    {
        Color tempColor;

        if (null != imageBGFrame)
        {
            tempColor = imageBGFrame.color;
            tempColor.a = 1.0f;
            imageBGFrame.color = tempColor;
        }

        if (null != imageBGFilm)
        {
            tempColor = imageBGFilm.color;
            tempColor.a = 1.0f;
            imageBGFilm.color = tempColor;
        }

        if (null != tweenBG)
        {
            tweenBG.ResetToBeginning();
            tweenBG.Play();
        }

        if (null != tweenSubject)
        {
            tweenSubject.ResetToBeginning();
            tweenSubject.Play();
        }

        if (null != imageOverlay && imageOverlay.gameObject.activeSelf && null != tweenOverlay)
        {
            tweenOverlay.ResetToBeginning();
            tweenOverlay.Play();
        }

        if (null != tweenCaption)
        {
            tweenCaption.ResetToBeginning();
            tweenCaption.Play();
        }
    }

    private void UpdateFields()
    {
        // With no subject every assigned part is hidden, so the card shows nothing.
        if (null == subject)
        {
            if (null != imageBGFrame)
            {
                imageBGFrame.gameObject.SetActive(false);
            }
            if (null != imageBGFilm)
            {
                imageBGFilm.gameObject.SetActive(false);
            }
            if (null != textCaption)
            {
                textCaption.gameObject.SetActive(false);
            }
            if (null != imageSubject)
            {
                imageSubject.gameObject.SetActive(false);
            }
            if (null != imageOverlay)
            {
                imageOverlay.gameObject.SetActive(false);
            }
        }
        else
        {
            Building subjectInfo = subject.GetComponent<Building>();

            // A subject without a Building component logs an error and leaves the card's parts as
            // they were.
            if (null == subjectInfo)
            {
                Debug.LogError("No building component found for ScrapbookEntry subject: " + subject.gameObject.name);
            }
            else
            {
                RectTransform myRectTransform = gameObject.GetComponent<RectTransform>();

                if (null != myRectTransform)
                {
                    // Each refresh sets a new tilt of up to rotateAroundZ degrees either way.
                    float randomRotation = Random.Range(-rotateAroundZ, rotateAroundZ);
                    myRectTransform.localRotation = Quaternion.AngleAxis(randomRotation, Vector3.forward);
                }

                if (null != imageBGFrame)
                {
                    imageBGFrame.gameObject.SetActive(true);
                }
                if (null != imageBGFilm)
                {
                    imageBGFilm.gameObject.SetActive(true);
                }
                if (null != textCaption)
                {
                    textCaption.gameObject.SetActive(true);
                    textCaption.text = subjectInfo.landmarkName;
                }
                if (null != imageSubject)
                {
                    imageSubject.gameObject.SetActive(true);
                    imageSubject.sprite = subjectInfo.spriteBG.sprite;
                }
                if (null != imageOverlay)
                {
                    if (null == subjectInfo.spriteLights)
                    {
                        imageOverlay.gameObject.SetActive(false);
                    }
                    else
                    {
                        imageOverlay.gameObject.SetActive(true);

                        // A width of zero or less keeps the overlay's existing position and size;
                        // only a positive width applies all four rect values from the building.
                        if (subjectInfo.lightsRectWidth > 0.0f)
                        {
                            imageOverlay.rectTransform.anchoredPosition = new Vector2(subjectInfo.lightsRectPosX, subjectInfo.lightsRectPosY);
                            imageOverlay.rectTransform.sizeDelta = new Vector2(subjectInfo.lightsRectWidth, subjectInfo.lightsRectHeight);
                        }
                        
                        imageOverlay.sprite = subjectInfo.spriteLights.sprite;
                    }
                }

                // Runs after the overlay is activated, so DoExposureFX sees it active and plays
                // its tween; a building never destroyed gets no exposure effect.
                if (DataManager.instance.GetBuildingDestructionCount(subjectInfo) > 0)
                {
                    DoExposureFX();
                }
            }
        }
    }
}
