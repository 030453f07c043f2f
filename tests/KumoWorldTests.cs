using MibeMex.Kumo;
using UnityEngine;
using Xunit;

public class KumoWorldTests : World
{
    [Fact]
    public void DelayStart_WaitsForTheWorldThenEnables()
    {
        Animator animator = null; GameObject shown = null;
        Host.Play(() =>
        {
            Make<WorldPlacement>();
            var delay = Make<DelayStart>();
            animator = delay.gameObject.AddComponent<Animator>();
            shown = new GameObject("shown");
            shown.SetActive(false);
            delay.animator = animator;
            delay.toEnable = new[] { shown };
            delay.timeBeforeEnable = 0.5f;
        });
        Host.Frame();
        Assert.False(animator.enabled);
        Assert.False(WorldPlacement.isAllLoaded);
        Host.Frame();
        Assert.True(WorldPlacement.isAllLoaded);
        Host.Run(0.4f);
        Assert.False(animator.enabled);
        Assert.False(shown.activeSelf);
        Host.Run(0.2f);
        Assert.True(animator.enabled);
        Assert.True(shown.activeSelf);
    }
}
