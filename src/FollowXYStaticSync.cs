/*
 * Runs FollowXYSmooth objects off one shared static pulse timer so all instances retarget
 * together. The first Awake with a positive interval creates the timer; one call per round of
 * instance FixedUpdates advances it, and when it elapses a FollowXYStaticUTPNow broadcast makes
 * each enabled instance call UpdateTargetPosition. Between pulses each instance only eases toward
 * its last destination.
 */
using UnityEngine;

public class FollowXYStaticSync : FollowXYSmooth
{

    static Timer sPulseMoveTimerSync;
    static int sInstances = 0;
    static int sInstanceUpdateTicks = 0;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        if (m_PulseMoveInterval > 0.0f && sPulseMoveTimerSync == null)
        {
            sPulseMoveTimerSync = new Timer(m_PulseMoveInterval, false);
        }
        ++sInstances;
    }

    protected override void FixedUpdate()
    {
        // sInstanceUpdateTicks cycles from 0 to sInstances-1, and only the call that sees 0
        // advances the timer; e.g. three instances advance it once per three calls. Only that
        // caller grows its own m_PulseMoveDistance.
        if (m_PulseMoveInterval > 0 && sInstanceUpdateTicks == 0 && sPulseMoveTimerSync != null)
        {
            sPulseMoveTimerSync.Update(Time.deltaTime);
            if (sPulseMoveTimerSync.GetIsElapsed())
            {
                m_PulseMoveDistance += m_PulseMoveDistanceIncrease;
                Messenger.BroadcastToAllListeners(MsgKeys.FollowXYStaticUTPNow);
                sPulseMoveTimerSync.Reset();
            }
        }
        ++sInstanceUpdateTicks;
        if (sInstanceUpdateTicks >= sInstances)
        {
            sInstanceUpdateTicks = 0;
        }

        Move();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Messenger.AddListener(gameObject, MsgKeys.FollowXYStaticUTPNow, OnFollowXYStaticUTPNow);
    }

    protected override void OnDisable()
    {
        Messenger.RemoveListener(gameObject, MsgKeys.FollowXYStaticUTPNow, OnFollowXYStaticUTPNow);
        base.OnDisable();
    }

    protected virtual void OnDestroy()
    {
        --sInstances;
    }

    void OnFollowXYStaticUTPNow()
    {
        UpdateTargetPosition();
    }

}
