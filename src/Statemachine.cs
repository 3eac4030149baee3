using System;
using UnityEngine;

/// <summary>
/// Calls the active state delegate each physics step, with ENTER and EXIT events sent on each
/// change.
/// </summary>
public class StateMachine : MonoBehaviour
{
    public delegate void State( StateEvent evt );
    protected State activeState = StateVoid;
    protected State previousState = StateVoid;
    protected State nextState = StateVoid;
    static void StateVoid( StateEvent evt ) { }
    static void FunctionVoid() { }

    public delegate void PreState();
    public delegate void PostState();
    public PreState preStateUpdate = FunctionVoid;
    public PostState postStateUpdate = FunctionVoid;

    public float stateTime;

    protected void FixedUpdate()
    {
        stateTime = Time.time - stateStartTime;
        preStateUpdate();
        activeState( StateEvent.UPDATE );
        postStateUpdate();
    }

    /// <summary>
    /// Changing to the state already active does nothing; TriggerState always fires EXIT and ENTER.
    /// </summary>
    public void ChangeState( State newState )
    {
        if( newState != activeState )
        {
            TriggerState( newState );
        }
    }

    private void NextState()
    {
        ChangeState( nextState );
    }

    // the below has only been made public so the objects inside the statemachine can be debugged


    public void TriggerState( State newState )
    {
        previousState = activeState;
        activeState = newState;

        // The old state gets EXIT after activeState already points to the new one.
        previousState( StateEvent.EXIT );
        stateStartTime = Time.time;
        activeState( StateEvent.ENTER );
    }

    public bool IsChangingForDifferentState()
    {
        return activeState != previousState;
    }

    // a way to make calling an is state a little better in terms of aesthetics and hides article usage
    public bool IsState( State theState )
    {
        return ( activeState == theState );
    }

    public bool IsPreviousState( State theState )
    {
        return ( previousState == theState );
    }

    // a way to make calling the set state a little better in terms of aesthetics and hides article usage
    public void SetPreStateUpdate( PreState newPreStateUpdate )
    {
        preStateUpdate = newPreStateUpdate;
    }

    public void SetPostStateUpdate( PostState newPostStateUpdate )
    {
        postStateUpdate = newPostStateUpdate;
    }

    // Time dependent random action
    private bool RandomAction( float p )
    {
        // A time-scaled chance; e.g. p = 2 at a 0.02 s step gives 0.5 × 0.02 = 1% per call. p of 0
        // never fires.
        return ( ( p != 0 ) && ( ( 1.0f / p ) * Time.deltaTime > UnityEngine.Random.Range( 0.0f, 1.0f ) ) );
    }

    // Time dependent lerp factor
    private float GetLerpFactor()
    {
        return 40.0f * Time.deltaTime;
    }

    private float stateStartTime;
}
