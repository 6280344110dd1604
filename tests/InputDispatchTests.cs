/*
 * Subscribes throwaway ENTER receivers that log their name into a shared list and return a fixed
 * consume flag. It then taps ENTER through the scripted editor and compares the logged order. One
 * test instead checks a hold that ends while a text field has the focus.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using Xunit;

namespace BuildingEditor.Tests
{
    // Rules of InputManager's dispatch: ascending priority, the first receiver that returns true consumes the input,
    // subscriptions that did not opt in are skipped while the mouse is over a button or a scroll view.
    public class InputDispatchTests
    {
        /// <summary>
        /// overButton and overScrollView default to true, so a receiver only loses input over a
        /// button or a scroll view when a test passes false. The returned receiver is not kept by
        /// the tests.
        /// </summary>
        private static ScpInputReceiver Subscribe(List<string> calls, string name, int priority, bool consume, bool overButton = true, bool overScrollView = true)
        {
            ScpInputReceiver receiver = new ScpInputReceiver();
            receiver.SubscribeToInput(EInputAction.ENTER, EInputPressStep.PRESS_START, priority, () =>
            {
                calls.Add(name);
                // The value returned here decides whether the dispatch stops at this receiver.
                return consume;
            }, overButton, overScrollView);
            return receiver;
        }

        [Fact]
        public void ReceiversAreCalledByAscendingPriorityUntilOneConsumes()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 2");
            List<string> calls = new List<string>();
            // The receivers subscribe in descending priority, so the expected order can only come
            // from sorting by priority and not from subscription order. Priority 40 is never
            // reached because 30 consumes.
            Subscribe(calls, "late", 40, false);
            Subscribe(calls, "consumer", 30, true);
            Subscribe(calls, "early", 20, false);

            editor.Run("tap ENTER");

            Assert.Equal(new[] { "early", "consumer" }, calls);
        }

        [Fact]
        public void AKeyReleasedWhileATextFieldHasTheFocusEndsItsHold()
        {
            using TestEditor editor = new TestEditor();
            // the prop preview turns while R is held
            string screen = editor.Run("frame 3\nclick .Icon_Object\nframe\nclick .Icon_Move\nframe\npoint 6 0 -2\nframe 2\n" +
                "press R\nframe 15\nclick TextField\nrelease R\nframe 15\nscreen");
            // The preview's extents are read 15 frames after the release. A hold that kept running
            // would keep turning the preview and change them.
            Assert.Matches("ScpPropsInstance \"PropsPreview\" id -1 at [^\\n]* mesh \\(1.41, 1, 1.41\\)", screen);
        }

        [Fact]
        public void OverAButtonOrScrollViewOnlyOptedInReceiversGetInput()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 2");
            List<string> calls = new List<string>();
            Subscribe(calls, "notOverButton", 20, false, overButton: false);
            Subscribe(calls, "notOverScroll", 21, false, overScrollView: false);
            Subscribe(calls, "always", 22, false);
            VisualElement root = ScpUIManager.GetRef().GetUIDocument().rootVisualElement;

            UIHost.Hover(root.Q<Button>("OpenFileManager_Button"));
            editor.Run("tap ENTER");
            Assert.Equal(new[] { "notOverScroll", "always" }, calls);

            // The list is cleared so the second check sees only the second tap. No receiver
            // consumes, so each opted-in one is called in priority order.
            calls.Clear();
            UIHost.Hover(root.Q<ScrollView>("Hierarchy_ScrollView"));
            editor.Run("tap ENTER");
            Assert.Equal(new[] { "notOverButton", "always" }, calls);
        }
    }
}
