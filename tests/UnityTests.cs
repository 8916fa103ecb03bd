// Rules of QuareVia's interface stack and inputs, run through the engine stand-in's frames on the scenes in UnityData/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuareVia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UnityTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a reset engine that has
    /// loaded the Boot scene and run one frame.
    /// </summary>
    public UnityTests()
    {
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "UnityData"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "academy-unity-tests"));
        Engine.Reset();
        // Sound playback is replaced with a callback that does nothing.
        InputBase.SetSoundPlayback(clip => { });
        Engine.LoadScene("Boot");
        Engine.Frame();
    }

    private static T Find<T>() where T : Component
    {
        // First throws when no live object carries a T, which fails the test.
        return Engine.liveObjects.Select(go => go.GetComponent<T>()).First(c => c != null);
    }

    private static void Settle()
    {
        // A transition is given at most 20 frames to finish, and the assertion fails the test if
        // it is still running.
        for (int i = 0; i < 20 && InterfaceStack.inTransition; i++)
            Engine.Frame();
        Assert.False(InterfaceStack.inTransition);
    }

    [Fact]
    public void SceneStackPushReplacePopAndQuitWhenEmpty()
    {
        InterfaceStack.PushScene("A");
        Settle();
        InterfaceStack.PushScene("B");
        Settle();
        Assert.Equal("B", Engine.activeSceneName);
        // Replacing swaps B for C, so the stack becomes A, C, and the next pop lands on A.
        InterfaceStack.ReplaceScene("C");
        Settle();
        Assert.Equal("C", Engine.activeSceneName);
        InterfaceStack.PopScene();
        Settle();
        Assert.Equal("A", Engine.activeSceneName);
        Assert.Equal(InterfaceStack.StackMode.POP, InterfaceStack.lastSceneMode);
        Assert.False(Engine.quitRequested);
        // Popping the last scene leaves the stack empty, which asks the engine to quit.
        InterfaceStack.PopScene();
        Settle();
        Assert.True(Engine.quitRequested);
        Assert.Empty(UnityEngine.Debug.errors);
    }

    [Fact]
    public void ClicksAreIgnoredDuringATransition()
    {
        InputButton button = Find<InputButton>();
        GameObject flag = Engine.liveObjects.First(go => go.name == "Flag");
        InterfaceStack.PushScene("A");
        // Pushing a scene starts a transition that makes buttons non-interactable, so the click
        // below leaves Flag active.
        Assert.False(button.uiButton.interactable);
        button.OnClick();
        Assert.True(flag.activeSelf);
        Settle();
        Assert.True(button.uiButton.interactable);
        // Once the transition settles, the same click goes through and deactivates Flag.
        button.OnClick();
        Assert.False(flag.activeSelf);
        Assert.Empty(UnityEngine.Debug.errors);
    }

    [Fact]
    public void SliderModelReportsOnlyUserChanges()
    {
        Engine.LoadScene("Sliders");
        Engine.Frame();
        SliderModel model = Find<SliderModel>();
        List<float> heard = new List<float>();
        // The model starts at 2 in the range 0 to 5 with whole values, and setting it up reports
        // nothing to the listener.
        model.Initialize(2f, 0f, 5f, InputSlider.Values.WHOLE, heard.Add);
        Assert.Empty(heard);
        Slider slider = Find<Slider>();
        slider.value = 4f;
        Assert.Equal(new[] { 4f }, heard);
        // Changes made while clicks are disabled count as changes made by code, so the move to 1
        // is not reported.
        InputBase.DisableClicks();
        slider.value = 1f;
        InputBase.EnableClicks();
        Assert.Equal(new[] { 4f }, heard);
        Assert.Empty(UnityEngine.Debug.errors);
    }
}
