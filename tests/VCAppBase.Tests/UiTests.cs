/*
 * Each test starts from a freshly loaded portaudio scene, sends clicks, drags and key presses as
 * input lines, and reads the result from the screen lines through Shown, Screen and Texts. F1 both
 * cycles the colour scheme and toggles the device view, so a second press restores the scheme and
 * hides the cards.
 */
using System.Linq;
using Fentevia.VCAppBase.Log;
using Fentevia.VCAppBase.UI;
using Fentevia.VCAppBase.UI.ColorScheme;
using UnityEngine;
using UnityEngine.UI;
using VoiceChanger;
using Xunit;
using Logger = Fentevia.VCAppBase.Log.Logger;
using Object = UnityEngine.Object;

namespace VCAppBase.Tests
{
    /// <summary>
    /// The log window, colour schemes, panels and the device view of the `portaudio` scene.
    /// </summary>
    public class UiTests : SceneTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and a
        /// scene whose first frame has run.
        /// </summary>
        public UiTests()
        {
            Scenes.PortAudio();
            Load();
        }

        /// <summary>
        /// The texts that the screen shows for the objects of that name.
        /// </summary>
        private static string[] Texts(string name)
        {
            // Keeps the lines starting with "Text " plus the name and returns the text between the
            // first two quotes. An empty name matches every Text line, and line breaks appear as
            // the two characters \n.
            return Screen().Split('\n').Where(l => l.StartsWith("Text " + name)).Select(l => l.Split('"')[1]).ToArray();
        }

        [Fact]
        public void LogWindowShowsPushedMessagesFiltersThemByTypeAndScrolls()
        {
            // Clearing first leaves exactly 14 messages, of which the window shows the newest ten.
            // Hiding warnings brings in info 3, and scrollbar value 1 shows the oldest ten, info 0
            // to 9.
            Logger.Clear();
            for (int i = 0; i < 12; i++) Logger.Push("info " + i);
            Logger.Warning("a warning");
            Logger.Error("an error");
            Input("wait 0.05");

            // Blank LogLine texts are dropped so that only filled lines are compared.
            string[] Shown() => Texts("LogLine").Where(t => t != "").ToArray();
            Assert.Equal(Enumerable.Range(4, 8).Select(i => "info " + i).Append("a warning").Append("an error"), Shown());
            Assert.Contains("Text LogLine(Clone): \"an error\" " + Color.red, Screen());

            Input("WarningToggle off");
            Assert.Equal(Enumerable.Range(3, 9).Select(i => "info " + i).Append("an error"), Shown());
            Input("LogScrollbar 1");
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "info " + i), Shown());
        }

        /// <summary>
        /// The scheme colours reach the panel, its title, the status label, the toggle, the camera
        /// background and the log window, and a second F1 returns to the first scheme.
        /// </summary>
        [Fact]
        public void F1CyclesTheColourSchemesAndColorControllerRecoloursByTag()
        {
            var manager = Object.FindObjectOfType<ColorSchemeManager>();
            Scheme first = manager.SelectedScheme;
            Assert.StartsWith("Image DevicePanel: " + first.BackGround + " at ", Shown("DevicePanel"));

            Input("key F1");
            Scheme second = manager.SelectedScheme;
            Assert.NotEqual(first.BackGround, second.BackGround);
            Assert.StartsWith("Image DevicePanel: " + second.BackGround + " at ", Shown("DevicePanel"));
            Assert.StartsWith("Image DevicePanelTitle: " + second.OutLine + " at ", Shown("DevicePanelTitle"));
            Assert.EndsWith(second.OutLine.ToString(), Shown("StatusLabel"));
            Assert.Equal(second.SelectableColor.normalColor, Find<Toggle>("MicToggle").colors.normalColor);
            Assert.Equal(second.OuterFrame, Camera.main.backgroundColor);
            Assert.Equal(second.OutLine, Object.FindObjectOfType<LogWindow>().NormalColor);
            Input("key F1");
            Assert.StartsWith("Image DevicePanel: " + first.BackGround + " at ", Shown("DevicePanel"));

            // SetColor paints AccentImage orange (1, 0.5, 0), while DevicePanel keeps the scheme's
            // background.
            Object.FindObjectOfType<ColorController>().SetColor();
            Assert.StartsWith("Image AccentImage: " + new Color(1, 0.5f, 0) + " at ", Shown("AccentImage"));
            Assert.StartsWith("Image DevicePanel: " + first.BackGround + " at ", Shown("DevicePanel"));
        }

        /// <summary>
        /// A title drag moves the panel by the drag amount, and a resize drag grows it. A large
        /// shrink stops at 200 by 100, and pressing the title makes the panel the last sibling,
        /// drawn on top.
        /// </summary>
        [Fact]
        public void PanelsDragResizeDownToTheirMinimumComeToTheFrontCloseAndFoldOut()
        {
            var panel = Find<RectTransform>("DevicePanel");
            Assert.EndsWith("at (0.00, 0.00) size (400.00, 300.00)", Shown("DevicePanel"));
            Input("drag DevicePanelTitle 10 -20");
            Assert.EndsWith("at (10.00, -20.00) size (400.00, 300.00)", Shown("DevicePanel"));
            Input("drag DevicePanelResize 50 -30");
            Assert.EndsWith("at (10.00, -20.00) size (450.00, 330.00)", Shown("DevicePanel"));
            Input("drag DevicePanelResize -1000 1000");
            Assert.EndsWith("size (200.00, 100.00)", Shown("DevicePanel"));

            Input("press DevicePanelTitle");
            Assert.Equal(panel.parent.childCount - 1, panel.GetSiblingIndex());
            Input("DevicePanelClose");
            Assert.Null(Shown("DevicePanel"));

            // The panels start as PanelsManager says: the help panel hidden.
            Assert.NotNull(Shown("ControlPanel"));
            Assert.Null(Shown("HelpPanel"));

            // The foldout's second child is its content, inactive while the foldout is 40 high and
            // active once it expands to 400.
            GameObject content = Find<RectTransform>("Foldout").GetChild(1).gameObject;
            Assert.EndsWith("size (300.00, 40.00)", Shown("Foldout"));
            Assert.False(content.activeSelf);
            Input("FoldoutToggle on");
            Assert.EndsWith("size (300.00, 400.00)", Shown("Foldout"));
            Assert.True(content.activeSelf);
        }

        [Fact]
        public void MessageBoxIsSizedToItsTextAndReusedOnceClosed()
        {
            Transform canvas = Find<Transform>("Canvas");
            MessageBoxManager.Instance.OpenMsgBox(canvas, "Note", "Hello\nthere, world", 20, 10);

            // 12 characters of font size 20 by 2 lines, plus the insets (10, 10, 10, 40) and margins.
            var box = Find<MessageBoxPanel>("MessageBox(Clone)");
            Assert.Equal(new Vector2(10 + 10 + 20 + 120, 40 + 10 + 20 + 40), box.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(canvas, box.transform.parent);
            Assert.Equal(new[] { "Hello\\nthere, world", "Note" }, Texts("").Where(t => t.Contains("Note") || t.Contains("world")));

            Input("MessageBoxClose");
            // Closing only hides the box: no active MessageBoxPanel remains, and the next
            // OpenMsgBox shows the same object again.
            Assert.Empty(Object.FindObjectsOfType<MessageBoxPanel>());
            MessageBoxManager.Instance.OpenMsgBox(canvas, "Again", "x");
            Assert.Equal(box, Object.FindObjectsOfType<MessageBoxPanel>().Single());
        }

        [Fact]
        public void TabAndShiftTabMoveTheFocusAmongTheControlPanelsControls()
        {
            // The name from the one screen line ending in "(selected)", or null when nothing is
            // selected.
            string Selected() => Screen().Split('\n').SingleOrDefault(l => l.TrimEnd().EndsWith("(selected)"))?.Split(' ')[1].TrimEnd(':');
            Input("key Tab");
            Assert.Null(Selected());
            Input("press VolumeSlider");
            Assert.Equal("VolumeSlider", Selected());

            Input("key Tab");
            Assert.Equal("PitchSlider", Selected());
            // Either Shift key reverses the order: back from VolumeSlider comes ControlPanelClose,
            // then SetNameButton.
            Input("key LeftShift Tab");
            Assert.Equal("VolumeSlider", Selected());
            Input("key LeftShift Tab");
            Assert.Equal("ControlPanelClose", Selected());
            Input("key RightShift Tab");
            Assert.Equal("SetNameButton", Selected());
        }

        /// <summary>
        /// Before F1 no device card is shown. After it there is one card for the input and one for
        /// the output, each naming device 0 "stub", with the channel count on the first info line.
        /// </summary>
        [Fact]
        public void DeviceViewHasACardPerDeviceAndF1ShowsAndHidesIt()
        {
            Assert.Empty(Texts("DeviceText"));
            Input("key F1");
            Assert.Equal(new[] { "0: stub", "0: stub" }, Texts("DeviceText"));
            string[] info = Texts("InfoText");
            Assert.StartsWith("Max In ch:    1\\n", info[0]);
            Assert.StartsWith("Max Out ch:    1\\n", info[1]);
            Input("key F1");
            Assert.Empty(Texts("DeviceText"));
        }
    }
}
