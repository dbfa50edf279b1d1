/*
 * Tests the wizard's own controls outside any form: checkbox toggling, the step image for each
 * state, drop list sizing from its pictures, the range check of link labels, and text drawing with
 * offsets that leave no room. The constructor calls Media.Init so that the shared media and wizard
 * data are in place before any test runs.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Velneto.LorsaTix.Wizard;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Exposes the protected OnClick, so a test can click without a window.
        /// </summary>
        private class ClickableCheckBox : WizardListPanelCheckBox
        {
            public ClickableCheckBox() : base(0, 300, 20, "accept", "I accept", null) { }
            public void Click() { OnClick(System.EventArgs.Empty); }
        }

        public ControlTests()
        {
            // Runs Media's static constructor once per process; later calls do nothing.
            Media.Init();
        }

        [Fact]
        public void CheckBoxTogglesOnClickUnlessDisabled()
        {
            ClickableCheckBox box = new ClickableCheckBox();
            // The first child control is taken to be the picture that shows the checked state.
            PictureBox graphic = (PictureBox)box.Controls[0];
            Image notChecked = graphic.Image;
            box.Click();
            Assert.True(box.Checked);
            Assert.Equal(CheckState.Checked, box.CheckState);
            Assert.NotSame(notChecked, graphic.Image);
            box.Click();
            Assert.False(box.Checked);
            Assert.Equal(CheckState.Unchecked, box.CheckState);
            Assert.Same(notChecked, graphic.Image);
            box.Enabled = false;
            // A click on a disabled box leaves it unchecked.
            box.Click();
            Assert.False(box.Checked);
        }

        [Fact]
        public void StepShowsTheImageOfItsState()
        {
            WizardListPanelStep step = new WizardListPanelStep(0, 200, 20, "step", "Software");
            PictureBox graphic = (PictureBox)step.Controls[0];
            Image inProgress = graphic.Image;
            step.CheckState = CheckState.Checked;
            Image completed = graphic.Image;
            step.CheckState = CheckState.Unchecked;
            Image notStarted = graphic.Image;
            // Each of the three states shows its own image, and going back to Indeterminate shows
            // the same instance again.
            Assert.Equal(3, new HashSet<Image> { inProgress, completed, notStarted }.Count);
            step.CheckState = CheckState.Indeterminate;
            Assert.Same(inProgress, graphic.Image);
        }

        [Fact]
        public void DropListSizesItsListFromItsPictures()
        {
            WizardDropListImage list = new WizardDropListImage();
            list.KdsDropdownMaxItems = 2;
            list.KdsImages = new List<Image> { new Bitmap(40, 10), new Bitmap(40, 30), new Bitmap(40, 20) };
            Assert.Equal(3, list.Items.Count);
            // The tallest picture is 30, and the item height is 34; two visible items make 68 plus
            // the top and bottom borders.
            Assert.Equal(34, list.ItemHeight);
            Assert.Equal(68 + SystemInformation.BorderSize.Height * 2, list.DropDownHeight);
            list.KdsImages = new List<Image>();
            Assert.Empty(list.Items);
        }

        [Fact]
        public void LinkLabelLinksOnlyARangeInsideTheText()
        {
            WizardLinkLabel label = new WizardLinkLabel();
            label.SetText("Visit help", 6, 4, "http://help.example/");
            Assert.Equal(new LinkArea(6, 4), label.LinkArea);
            Assert.Equal("http://help.example/", label.Links[0].LinkData);
            // 6 + 5 runs past the 10-character text, so no link is set at all.
            label.SetText("Visit help", 6, 5, "http://help.example/");
            Assert.Empty(label.Links);
        }

        [Fact]
        public void DrawTextDropsOffsetsThatLeaveNoRoom()
        {
            // Offsets of 60 and 40 leave no width in a 100-pixel bitmap; dark pixels in the left
            // 30 columns show that the text was drawn from the left edge once the offsets were
            // dropped.
            WizardDrawText text = new WizardDrawText { Text = "WWWW", ForeColor = Color.Black, OffsetLeft = 60, OffsetRight = 40 };
            Bitmap bitmap = new Bitmap(100, 30);
            text.Draw(bitmap, Color.White, true);
            bool inked = false;
            for (int x = 0; x < 30; x++)
                for (int y = 0; y < 30; y++)
                    inked |= bitmap.GetPixel(x, y).R < 128;
            Assert.True(inked);
        }
    }
}
