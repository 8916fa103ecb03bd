/*
 * Checks two screen behaviours: a store heading whose exit is refused by a callback until the
 * callback allows leaving, and tip paging that wraps forward and walks back in reverse. The
 * heading test builds its own interface stack and heading objects and destroys them in a finally
 * block, so later tests that share the static stack state start clean.
 */
using System.Collections.Generic;
using System.Reflection;
using Dungeon;
using QuareVia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DungeonTests
{
    [Collection("Game")]
    public class ScreensTests
    {
        [Fact]
        public void StoreHeadingRefusesToLeaveWhileCanExitSaysNo()
        {
            GameObject stackObject = new GameObject("InterfaceStack");
            stackObject.AddComponent<InterfaceStack>();
            GameObject headingObject = new GameObject("Heading");
            SceneExitModel exit = headingObject.AddComponent<SceneExitModel>();
            SceneHeadingModel heading = headingObject.AddComponent<SceneHeadingModel>();
            Fields.Set(heading, "m_headingText", headingObject.AddComponent<Text>(), "m_exitModel", exit);
            bool tooManyItems = true;
            try
            {
                // The lambda captures the local, so clearing tooManyItems later changes its answer
                // from refuse to allow without initializing again.
                heading.Initialize("Refill, Repair, Buy and Sell", () => !tooManyItems);
                exit.ButtonExit();
                Assert.False(InterfaceStack.inTransition);

                tooManyItems = false;
                exit.ButtonExit();
                Assert.True(InterfaceStack.inTransition);
                Assert.Equal(InterfaceStack.StackMode.POP, InterfaceStack.lastSceneMode);
            }
            finally
            {
                // A started transition leaves clicks disabled, and no frames run here to finish
                // it, so clicks are turned back on for later tests.
                if (InterfaceStack.inTransition) { InputBase.EnableClicks(); }
                Object.DestroyImmediate(headingObject);
                Object.DestroyImmediate(stackObject);
            }
        }

        [Fact]
        public void TipsPageForwardAndBackAndWrap()
        {
            List<string> cycle = new List<string> { TipText.GetNextTip(TipText.Category.GAME) };
            string tip;
            // Starting from whatever tip is current, this advances until the first tip comes round
            // again; with tips t0, t1, t2 it reads t0, t1, t2, t0 and keeps [t0, t1, t2].
            while ((tip = TipText.GetNextTip(TipText.Category.GAME)) != cycle[0])
            {
                cycle.Add(tip);
                Assert.True(cycle.Count < 1000, "next tip never wraps to the first");
            }
            Assert.True(cycle.Count > 1);

            // The position now sits on cycle[0], so going back yields t2, t1, t0, which proves
            // that going back also wraps.
            for (int i = cycle.Count - 1; i >= 0; i--)
            {
                Assert.Equal(cycle[i], TipText.GetPreviousTip(TipText.Category.GAME));
            }
        }
    }
}
