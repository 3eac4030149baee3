using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts scaled game time from m_ResetTime and shows it on a Text on the same object. Without a
/// Text it still counts.
/// </summary>
public class Stopwatch : MonoBehaviour
{

    /// <summary>
    /// At 0 the count stops advancing even though m_IsRunning stays true.
    /// </summary>
    [Range(0.0f, 10.0f)]
    public float m_Scale = 1.0f;          // Stopwatch will run faster/slower than realtime by this factor

    public bool m_IsRunning = true;
    public float m_ResetTime;

    public enum DisplayModes
    {
        DisplayAsClock,        // Time since midnight
        DisplayAsTotal         // Total time since stopwatch started
    }
    public DisplayModes m_DisplayMode;

    public string m_DisplayFormat = "{0:D2}:{1:D2}";

    // This can be used to trigger a custom messsage broadcast
    // for a callback or event function exactly
    // when the milestone specified by variable below is reached
    public string messageToBroadcast = "";
    public float milestoneToTriggerMethodAt = 0;

    protected Text m_DisplayText;
    protected float m_Elapsed = 0.0f;


    public void Awake()
    {
        Reset();

        m_DisplayText = GetComponent<Text>();
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime is the fixed step, so each physics tick adds the fixed
    /// step times m_Scale.
    /// </summary>
    public void FixedUpdate()
    {
        if (m_IsRunning) {
            // Records which side of the milestone the count was on before this step. The broadcast
            // then fires on the step that reaches or crosses it, for example milestone 5 with a
            // step from 4.99 to 5.01.
            bool wasPastMilestone = m_Elapsed > milestoneToTriggerMethodAt;
            m_Elapsed += Time.deltaTime * m_Scale;
            // if there is a set message to broadcast
            // and elapsed time is exactly equal or greater that desired milestone
            // broadcast the message.
            if (messageToBroadcast != null && messageToBroadcast.Length > 0) {
                if (m_Elapsed == milestoneToTriggerMethodAt ||
                    (wasPastMilestone && m_Elapsed <= milestoneToTriggerMethodAt) ||
                    (!wasPastMilestone && m_Elapsed >= milestoneToTriggerMethodAt)) {
                    Messenger.BroadcastToAllListeners(messageToBroadcast);
                }
            }

            // Text is refreshed only while running, so a paused stopwatch keeps showing its last
            // value.
            if (null != m_DisplayText)
            {
                switch (m_DisplayMode)
                {
                    case DisplayModes.DisplayAsClock:
                        m_DisplayText.text = GetElapsedAsClockTime();
                        break;

                    case DisplayModes.DisplayAsTotal:
                        m_DisplayText.text = GetElapsedAsTotal();
                        break;

                    default:
                        break;
                }
            }
        }
    }

    public void SetElapsed(float ElapsedSeconds)
    {
        m_Elapsed = ElapsedSeconds;
    }

    public float  GetElapsed()
    {
        return m_Elapsed;
    }

    /// <summary>
    /// The cast truncates, so 1.2345 s gives 1234.
    /// </summary>
    public int GetElapsedMilliseconds()
    {
        return (int)(m_Elapsed * 1000.0f);
    }

    public string GetElapsedAsClockTime()
    {
        // Work out the HOURS by working out how many seconds equal 1 hour (60 * 60 = 3600), then dividing the total seconds by this number to get the total hours.  Then we use % to get the remainder, which will be our hours value because we divided by hours already.
        int hours = (int)(m_Elapsed / 3600) % 12;


        // Work out the MINUTES in a simlar way.  There are 60 minutes in an hour, and 60 seconds in a minute, so 60 * 60 = 3600 seconds total.  We divide the total seconds by 60 to get the number of minutes.  Then we use % 60 to get the remainder, which will be our minutes, because we divided by 60 already.
        int minutes = (int)(m_Elapsed / 60) % 60;

        // Midnight should be 12:XX not 00:XX
        if (hours == 0)
        {
            hours = 12;
        }

        // The format receives hours as {0} and minutes as {1}. Hours run 12, 1 to 11, so 46800 s
        // (13 hours) shows 01:00.
        return string.Format(m_DisplayFormat, hours, minutes);
    }

    public string GetElapsedAsTotal()
    {
        // Work out the HOURS by working out how many seconds equal 1 hour (60 * 60 = 3600), then dividing the total seconds by this number to get the total hours.  Then we use % to get the remainder, which will be our hours value because we divided by hours already.
        int hours = (int)(m_Elapsed / 3600) % 12;


        // Work out the MINUTES in a simlar way.  There are 60 minutes in an hour, and 60 seconds in a minute, so 60 * 60 = 3600 seconds total.  We divide the total seconds by 60 to get the number of minutes.  Then we use % 60 to get the remainder, which will be our minutes, because we divided by 60 already.
        int minutes = (int)(m_Elapsed / 60) % 60;


        int seconds = (int)(m_Elapsed) % 60;


        // Hours wrap at 12 here too. For example, 3725 s shows 01:02:05, 125 s shows 02:05, and 45
        // s shows :45 with a leading colon.
        if (hours > 0)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
        }
        else if (minutes > 0)
        {
            return string.Format("{0:D2}:{1:D2}", minutes, seconds);
        }

        return string.Format(":{0:D2}", seconds);
    }

    public bool GetIsRunning()
    {
        return m_IsRunning;
    }

    /// <summary>
    /// Only restores the start value and leaves m_IsRunning unchanged. Awake calls it, so play
    /// starts at m_ResetTime.
    /// </summary>
    public void Reset()
    {
        m_Elapsed = m_ResetTime;
    }

    public void Pause()
    {
        m_IsRunning = false;
    }

    public void Go()
    {
        m_IsRunning = true;
    }

}
