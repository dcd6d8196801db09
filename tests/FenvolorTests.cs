/*
 * Unit tests for FENVOLOR's helpers outside the running game: FadeTimer ramps and pulses,
 * InputState's new-press checks, MessageBoxManager's queue, ThreadSession's completion event, the
 * Fade effect and Button's click burst. Each step is a GameTime from Step, so elapsed time is
 * exact and every timing can be traced by hand. The input tests share InputState's static pad
 * arrays, which Press and Hold write directly. Tests that press buttons end with
 * Press(PlayerIndex.One) and no buttons, which leaves every pad up for whatever runs next.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

using FENVOLOR.Globals;
using FENVOLOR.Helpers;
using FENVOLOR.Live;
using FENVOLOR.MessageBoxes;

namespace ComedyNight.Tests
{
    /// <summary>
    /// FENVOLOR's timers, input, message boxes, async watcher, fade and button.
    /// </summary>
    public class FenvolorTests
    {
        /// <summary>
        /// Only the elapsed time carries the step and total game time stays zero, so a run of calls
        /// advances the code under test by exactly the sum of the steps.
        /// </summary>
        static GameTime Step(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        // Clears every pad, then presses buttons on one pad as a new press (up last update).
        static void Press(PlayerIndex player, params Buttons[] buttons)
        {
            // Both last and current states are cleared on all four pads, so nothing left from
            // another test counts as held or as newly pressed.
            for (int i = 0; i < 4; i++)
            {
                InputState.LastGamePadStates[i] = new GamePadState();
                InputState.CurrentGamePadStates[i] = new GamePadState();
            }
            // Sticks and triggers stay at rest, and this pad's last state was just cleared, so
            // every listed button reads as a new press. Called with no buttons, it leaves all pads
            // up.
            InputState.CurrentGamePadStates[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons);
        }

        // The next update: whatever is down is now held.
        static void Hold()
        {
            // Copying current into last is what one real update does when nothing changes: buttons
            // still down stop being new presses.
            for (int i = 0; i < 4; i++)
                InputState.LastGamePadStates[i] = InputState.CurrentGamePadStates[i];
        }

        /// <summary>
        /// Each step moves the position by elapsed over transition time, 0.3 here, and the position
        /// clamps at both ends.
        /// </summary>
        [Fact]
        public void FadeTimer_EndsExactlyOnZeroAndOne()
        {
            FadeTimer timer = new FadeTimer();
            for (int i = 0; i < 3; i++)
                timer.UpdateTransition(Step(0.3), TimeSpan.FromSeconds(1), true);
            // Three steps give 0.3, 0.6 and 0.9. A fourth would give 1.2, which must clamp to
            // exactly 1, hence the exact comparison.
            Assert.Equal(0.9f, timer.TransitionPosition, 4);
            timer.UpdateTransition(Step(0.3), TimeSpan.FromSeconds(1), true);
            Assert.True(timer.TransitionPosition == 1f);

            // Direction -1 runs the transition back like false: 1 - 0.3 = 0.7.
            timer.UpdateTransition(Step(0.3), TimeSpan.FromSeconds(1), -1);
            Assert.Equal(0.7f, timer.TransitionPosition, 4);
            for (int i = 0; i < 3; i++)
                timer.UpdateTransition(Step(0.3), TimeSpan.FromSeconds(1), false);
            // 0.7 falls to 0.4, then 0.1, then -0.2, which is clamped to exactly 0.
            Assert.True(timer.TransitionPosition == 0f);

            // A zero time jumps straight to the end, either way.
            timer.UpdateTransition(Step(0.016), TimeSpan.Zero, true);
            Assert.True(timer.TransitionPosition == 1f);
            timer.UpdateTransition(Step(0.016), TimeSpan.Zero, -1);
            Assert.True(timer.TransitionPosition == 0f);
        }

        [Fact]
        public void PulseTransition_SwingsBetweenExactEnds()
        {
            FadeTimer pulse = new FadeTimer();
            List<float> positions = new List<float>();
            // With 0.3 steps over 1 s the positions run 0.3, 0.6, 0.9, 1, 0.7, 0.4, 0.1, 0, 0.3.
            // Each end is hit exactly by clamping, and the direction then flips.
            for (int i = 0; i < 9; i++)
            {
                pulse.PulseTransition(Step(0.3), TimeSpan.FromSeconds(1));
                positions.Add(pulse.TransitionPosition);
            }

            Assert.True(positions[3] == 1f);
            Assert.Equal(0.7f, positions[4], 4);
            Assert.True(positions[7] == 0f);
            Assert.Equal(0.3f, positions[8], 4);
        }

        [Fact]
        public void InputState_NewPressForOnePlayerAndForAny()
        {
            PlayerIndex player;
            Press(PlayerIndex.Three, Buttons.A);

            // Only pad three is down, and only A on it.
            Assert.True(InputState.IsNewButtonPress(Buttons.A, PlayerIndex.Three));
            Assert.False(InputState.IsNewButtonPress(Buttons.A, PlayerIndex.One));
            Assert.False(InputState.IsNewButtonPress(Buttons.B, PlayerIndex.Three));
            // With no player given, every pad is checked and the one with the press is returned,
            // here pad three.
            Assert.True(InputState.IsNewButtonPress(Buttons.A, null, out player));
            Assert.Equal(PlayerIndex.Three, player);
            Assert.False(InputState.IsNewButtonPress(Buttons.B, null, out player));

            // Held since the last update: no longer new.
            Hold();
            Assert.False(InputState.IsNewButtonPress(Buttons.A, PlayerIndex.Three));
            Assert.False(InputState.IsNewButtonPress(Buttons.A, null));
            // Clears every pad so later tests start with nothing down.
            Press(PlayerIndex.One);
        }

        [Fact]
        public void MessageBoxManager_ShowsBoxesInTurnAndClosesOnTheirPlayersA()
        {
            MessageBoxManager manager = new MessageBoxManager();
            Assert.False(manager.isMessageDisplayed);
            // The first box takes OK, blue and player two. The second gives only a title and text,
            // so it keeps the defaults that accept any player.
            manager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("First", "for player two", MessageBoxButtons.OK, Color.Blue, PlayerIndex.Two));
            manager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("Second", "for anyone"));
            Assert.True(manager.isMessageDisplayed);

            // Only the first box's player closes it; A from player one is ignored.
            PressAndRun(manager, PlayerIndex.One);
            Assert.True(manager.isMessageDisplayed);

            // Player two's A closes the first; the second (any player) shows.
            PressAndRun(manager, PlayerIndex.Two);
            Assert.True(manager.isMessageDisplayed);

            // Any player closes the second box, so player four's A empties the queue.
            PressAndRun(manager, PlayerIndex.Four);
            Assert.False(manager.isMessageDisplayed);
            Press(PlayerIndex.One);
        }

        // A new press, then held for half a second of updates (the OK button's burst is 0.3 s).
        static void PressAndRun(MessageBoxManager manager, PlayerIndex player)
        {
            Press(player, Buttons.A);
            // This first update sees A as a new press and starts the OK button's burst.
            manager.Update(Step(0.1));
            // From here A is held, so the four further updates (0.4 s) let the burst run out
            // without a second press reaching the next box.
            Hold();
            for (int i = 0; i < 4; i++)
                manager.Update(Step(0.1));
        }

        [Fact]
        public void ThreadSession_RaisesOperationCompletedOnceWhenDone()
        {
            // A TaskCompletionSource gives a task the test completes when it chooses.
            TaskCompletionSource<bool> operation = new TaskCompletionSource<bool>();
            ThreadSession session = new ThreadSession(operation.Task);
            List<IAsyncResult> results = new List<IAsyncResult>();
            session.OperationCompleted += (sender, e) => results.Add(e.AsyncResult);

            // Before the task is done, updating raises nothing.
            session.Update(null);
            Assert.Empty(results);

            operation.SetResult(true);
            // Two updates after completion must still give exactly one event. Its AsyncResult is
            // the task itself, since Task implements IAsyncResult.
            session.Update(null);
            session.Update(null);
            Assert.Single(results);
            Assert.Same(operation.Task, results[0]);
        }

        [Fact]
        public void Fade_FadesOutRaisesItsIdAndFadesBackIn()
        {
            FENVOLOR.Effects.Fade fade = new FENVOLOR.Effects.Fade();
            List<int> ids = new List<int>();
            fade.hasFadedOut += (sender, id) => ids.Add(id);
            // Fades out toward black and reports id 7. With 0.25 s steps, four updates are not yet
            // enough.
            fade.FadeTo(7, 1f);

            for (int i = 0; i < 4; i++)
                fade.Update(Step(0.25));
            Assert.Empty(ids);

            // Fully black: the event fires once and the fade turns back.
            fade.Update(Step(0.25));
            // The event carries the id given to FadeTo.
            Assert.Equal(new[] { 7 }, ids);
            Assert.False(fade.hasFadedIn);

            // Three more steps bring the fade back in.
            for (int i = 0; i < 3; i++)
                fade.Update(Step(0.25));
            Assert.True(fade.hasFadedIn);
            // One more update after fading in leaves the list unchanged, so the event does not
            // fire on the way back.
            fade.Update(Step(0.25));
            Assert.Equal(new[] { 7 }, ids);
        }

        [Fact]
        public void Button_ActivatesAndRaisesClickEndAfterItsBurst()
        {
            Button button = new Button(Button.ButtonType.A, "OK");
            List<PlayerIndex> clicks = new List<PlayerIndex>();
            button.ClickEnd += (sender, player) => clicks.Add(player);

            // Activation starts a burst for player three. At 0.15 s, a second activation for
            // player one is ignored: there is no click yet and the button is still active.
            button.Activate(PlayerIndex.Three);
            Assert.True(button.isActive);
            button.Update(Step(0.15));
            button.Activate(PlayerIndex.One);
            Assert.Empty(clicks);
            Assert.True(button.isActive);

            // At 0.3 s the burst ends. ClickEnd fires with the player that first activated the
            // button, and the button goes inactive.
            button.Update(Step(0.15));
            Assert.Equal(new[] { PlayerIndex.Three }, clicks);
            Assert.False(button.isActive);

            // Further updates raise nothing more.
            button.Update(Step(0.15));
            Assert.Single(clicks);
        }
    }
}
