using UnityEngine;
using UnityEngine.UI;

public class VersionDisplay : MonoBehaviour
{
    public bool includeBuildStamp;
    
   // Used to get the version# and build number of the project and display it in this text field
    private Text myText;

    // Use this for initialization
    void Start()
    {
        // The stamp asset is loaded even when includeBuildStamp is false or there is no Text.
        string fileContents = (Resources.Load("CurrentBuildStamp") as TextAsset).text; 
        myText = GetComponent<Text>();
        if(null != myText)
        {
            string sVersionText = CurrentBundleVersion.version;

            if(includeBuildStamp)
            {
                // The stamp is joined with a dot, so version 1.2 and stamp 345 give 1.2.345.
                sVersionText = sVersionText + "." + fileContents;
            }

            myText.text = sVersionText;
        }
    }
}
