/// <summary>
/// Event a StateMachine state delegate receives: once on entering, each physics step, once on leaving.
/// </summary>
public enum StateEvent
{
	ENTER,
	UPDATE,
	EXIT
}
