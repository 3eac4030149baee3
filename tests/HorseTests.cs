// The horse under the player's hand: swipe steering along the roads (J3), the double tap (J4) and waking
// from statue, through the example's scene and commands.
using Pathfinding;
using UnityEngine;
using Xunit;

public class HorseTests
{

	[Fact]
	public void SwipeShowsArrowAndGallopsNodeToNodeAlongRoads()
	{
		Scene s = Play.Round(sc => Play.HorseAt(sc, Vector3.zero));
		Horse h = s.Horse;
		GameObject arrow = h.directionArrow.spriteRenderers[0].gameObject;
		Assert.Equal("Idle", Commands.StateName(h));
		Assert.False(arrow.activeSelf);

		Commands.Drag(s, 50f, 0f);
		Assert.True(arrow.activeSelf);
		Assert.False(h.directionArrow.spriteRenderers[1].gameObject.activeSelf);	// no stacked swipes yet
		float lastX = 0f;
		for (int i = 0; i < 220; i++)	// 4.4 s east: past the node at x = 120 to the city's edge at 240
		{
			Host.Frame();
			Vector3 p = h.transform.position;
			Assert.True(Mathf.Abs(p.y) < 0.01f && p.x >= lastX - 1.5f, "off the east road at " + p);
			lastX = p.x;
		}
		Assert.Equal("Galloping", Commands.StateName(h));
		Assert.False(arrow.activeSelf);	// faded out once the swipe ended
		Assert.InRange(lastX, 235f, 245f);

		Commands.Drag(s, 0f, 50f);
		for (int i = 0; i < 150; i++)
		{
			Host.Frame();
			Assert.True(Play.OnRoad(h.transform.position, 1.5f), "off road at " + h.transform.position);
		}
		Assert.InRange(h.transform.position.x, 238f, 242f);
		Assert.True(h.transform.position.y > SceneBuilder.Spacing, "did not pass the next node north: " + h.transform.position);
		Assert.Empty(Host.Exceptions);
	}

	static float Stride(Horse h, int frames)
	{
		Vector3 from = h.transform.position;
		Host.Run(frames * 0.02f);
		return Vector3.Distance(from, h.transform.position);
	}

	[Fact]
	public void StackedSwipesSpeedUpOnlyWhileVoidPowerLasts()
	{
		// On the road south of the landmark's block (a trampled landmark would void its block: more void power).
		Scene s = Play.Round(sc => Play.HorseAt(sc, new Vector3(0f, -SceneBuilder.Spacing, 0f)));
		Horse h = s.Horse;
		Mover mover = h.GetComponent<Mover>();
		h.voidPowerCurrent = 0.04f;	// a little void power: about 0.6 s of galloping on two stacked swipes

		Commands.Drag(s, 50f, 0f);	// the first swipe stacks nothing
		Host.Run(0.1f);
		float plain = Stride(h, 10);
		Assert.Equal(1f, mover.speedFactor);
		Commands.Drag(s, 50f, 0f);
		Assert.True(mover.speedFactor > 1f);
		Commands.Drag(s, 50f, 0f);
		Assert.True(h.directionArrow.spriteRenderers[1].gameObject.activeSelf);	// the arrow shows the stack
		Assert.True(Stride(h, 5) * 2f > plain * 1.3f, "stacked swipes did not speed the horse up");

		Assert.True(Play.RunUntil(() => h.GetVoidPowerCurrent() <= 0f, 1.5f), "void power did not drain");
		Assert.Equal(1f, mover.speedFactor);
		Commands.Drag(s, 50f, 0f);
		Commands.Drag(s, 50f, 0f);
		Assert.Equal(1f, mover.speedFactor);	// no stacking without void power
		Assert.Equal(plain, Stride(h, 10), 1);
	}

	[Fact]
	public void NavigationBlockerRulesOutTheNeighbourBehindIt()
	{
		Scene s = Play.Round(sc => Play.HorseAt(sc, Vector3.zero));
		Vector3 northEast = new Vector3(1f, 0.8f, 0f).normalized, east = new Vector3(120f, 0f, 0f);
		GraphNode start = null;
		Assert.Same(s.Roads.GetNearestNode(east), s.Roads.GetNearestNodeInPreferredDirection(Vector3.zero, northEast, ref start));

		GameObject blocker = new GameObject("Roadblock") { layer = SceneBuilder.LayerNavBlockers };
		blocker.transform.position = new Vector3(60f, 0f, 0f);
		BoxCollider wall = blocker.AddComponent<BoxCollider>();
		wall.size = new Vector3(10f, 300f, 10f);	// a wall across the east road
		Assert.Same(s.Roads.GetNearestNode(new Vector3(0f, 120f, 0f)), s.Roads.GetNearestNodeInPreferredDirection(Vector3.zero, northEast, ref start));

		// Swiped east-north-east, the horse takes the north road instead of the blocked east one.
		Commands.Drag(s, 50f, 40f);
		Host.Run(1f);
		Vector3 p = s.Horse.transform.position;
		Assert.True(Mathf.Abs(p.x) < 1f && p.y > 30f, "did not turn north at the blocker: " + p);

		blocker.transform.position = new Vector3(0f, 60f, 0f);	// now across the north road instead
		wall.size = new Vector3(300f, 10f, 10f);
		start = null;
		Assert.Same(s.Roads.GetNearestNode(east), s.Roads.GetNearestNodeInPreferredDirection(Vector3.zero, northEast, ref start));
	}

	[Fact]
	public void DoubleTapRearsUpThenStandsOnRearUpComplete()
	{
		Scene s = Play.Round(sc => Play.HorseAt(sc, Vector3.zero));
		Horse h = s.Horse;
		Commands.Drag(s, 50f, 0f);
		Host.Run(0.5f);
		Assert.Equal("Galloping", Commands.StateName(h));

		Commands.DoubleTap(s);
		Assert.Equal("RearingUp", Commands.StateName(h));
		Vector3 at = h.transform.position;
		Host.Run(1.1f);	// the RearUp clip is 1.2 s long; its trigger is at the end
		Assert.Equal("RearingUp", Commands.StateName(h));
		Assert.True(Play.RunUntil(() => h.IsState(h.StateIdle), 0.3f), "did not stand after rearing");
		Host.Run(0.5f);
		Assert.Equal(at, h.transform.position);	// rearing stopped the gallop
		Assert.Equal("Idle", Commands.StateName(h));
	}
}
