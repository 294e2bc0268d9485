/*
 * Checks the field types and the controls bound to them: how FieldSingle formats, parses, handles
 * null and orders, and how text boxes, combo boxes, check boxes, radio group boxes, list boxes and
 * labeled controls show a bound field and write user changes back to it. Most tests bind a field,
 * change the control, and read DisplayValue or Value; where the field changes, LoadData carries
 * the change back to the control. Controls that need a shown window or focus are put on a Form,
 * while the others are used on their own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using CutilDotNet.Util;
using utilUIDotNet.Controls;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.UserControls;
using utilUIDotNet.UserControls.Basic;
using utilUIDotNet.UserControls.Fields;
using Xunit;

namespace utilUIDotNet.Tests
{
    public class FieldTests
    {
        [Fact]
        public void FieldSingleShowsItsScaleAndParsesText()
        {
            // The second argument sets the number of decimals shown, so 1.5 with 3 displays as 1.5
            // formatted with F3.
            FieldSingle field = new FieldSingle(1.5f, 3);
            Assert.Equal(1.5f.ToString("F3"), field.DisplayValue);
            // A default FieldSingle is null, while an explicit 0 is a value, so zero and empty
            // stay distinct.
            Assert.True(new FieldSingle().IsNull);
            Assert.False(new FieldSingle(0f).IsNull);

            // The text is built with ToString in the current culture, so parsing it back yields
            // 2.25 whatever the decimal separator is.
            field.DisplayValue = 2.25f.ToString();
            Assert.False(field.IsNull);
            Assert.Equal(2.25f, field.Value);

            // Text that does not parse makes the field null and its display empty.
            field.DisplayValue = "no number";
            Assert.True(field.IsNull);
            Assert.Equal("", field.DisplayValue);
        }

        [Fact]
        public void FieldSingleOrdersNullFirstAndLogsOtherTypes()
        {
            FieldSingle empty = new FieldSingle { DisplayValue = "" }, one = new FieldSingle(1f), two = new FieldSingle(2f);
            // Null sorts before any value and compares equal to another null; 1 sorts before 2.
            Assert.Equal(-1, empty.CompareTo(one));
            Assert.Equal(1, one.CompareTo(empty));
            Assert.Equal(0, empty.CompareTo(new FieldSingle { IsNull = true }));
            Assert.True(one.CompareTo(two) < 0);

            // The log's length before the call marks where new output begins, so only what this
            // comparison writes is searched.
            long logLength = File.Exists(AppLogging.LogFile) ? new FileInfo(AppLogging.LogFile).Length : 0;
            // Comparing with a FieldString returns 0 and writes an invalid type line to the log.
            Assert.Equal(0, one.CompareTo(new FieldString("1")));
            Assert.Contains("invalid type", File.ReadAllText(AppLogging.LogFile).Substring((int)logLength));
        }

        [Fact]
        public void TextBoxShowsAndWritesBackItsField()
        {
            using (ControlTextBox box = new ControlTextBox())
            {
                FieldString field = new FieldString("first");
                // Bind shows the field's text, and text typed into the box is written straight
                // back to DisplayValue.
                box.Bind(field);
                Assert.Equal("first", box.Text);
                box.Text = "typed";
                Assert.Equal("typed", field.DisplayValue);

                // In multiline mode the box holds CR LF line breaks, while the field keeps the
                // single LF it was given.
                box.Multiline = true;
                box.Text = "a\nb";
                Assert.Equal("a\r\nb", ((TextBox)box).Text);
                Assert.Equal("a\nb", field.DisplayValue);

                // Disable empties the bound field.
                box.Disable();
                Assert.Equal("", field.DisplayValue);
            }
        }

        [Fact]
        public void TextBoxGreysWhenReadOnlyOrWaitingForFocus()
        {
            using (ControlTextBox box = new ControlTextBox())
            {
                var editable = box.BackColor;
                box.ReadOnly = true;
                // UpdateBackColor is called after each ReadOnly change, and the box shows the
                // inactive grey while read-only. Setting EditableOnFocus greys the box straight
                // away.
                box.UpdateBackColor();
                Assert.Equal(utilUI.Colors.InActiveManagerBackground, box.BackColor);
                box.ReadOnly = false;
                box.UpdateBackColor();
                Assert.Equal(editable, box.BackColor);
                box.EditableOnFocus = true;
                Assert.Equal(utilUI.Colors.InActiveManagerBackground, box.BackColor);
            }
        }

        [Fact]
        public void SearchFieldShowsItsCueTextWhileEmpty()
        {
            using (Form form = new Form())
            using (ControlTextBox box = new ControlTextBox())
            {
                form.Controls.Add(box);
                form.Controls.Add(new TextBox { Top = 30 });
                form.Show();
                // Focus is moved to the other text box, so the search field is unfocused when
                // SearchField is switched on.
                form.Controls[1].Focus();
                // Switching SearchField on adds exactly one Label child as a cue, which stays
                // visible while the box is empty and hides once text is typed.
                box.SearchField = true;
                Label cue = Assert.Single(box.Controls.OfType<Label>());
                Assert.Equal("Suche...", cue.Text);
                Assert.True(cue.Visible);
                box.Text = "x";
                Assert.False(cue.Visible);
                form.Close();
            }
        }

        [Fact]
        public void ComboBoxBoundToFreeText()
        {
            using (ControlComboBox combo = new ControlComboBox())
            {
                FieldString field = new FieldString("free");
                combo.Bind(field);
                Assert.Equal("free", combo.Text);
                combo.Text = "changed";
                Assert.Equal("changed", field.DisplayValue);
                field.DisplayValue = "again";
                // A change made to the field shows in the combo only after LoadData.
                combo.LoadData();
                Assert.Equal("again", combo.Text);
            }
        }

        [Fact]
        public void ComboBoxBoundToAChoiceOfFields()
        {
            using (ControlComboBox combo = new ControlComboBox())
            {
                FieldString field = new FieldString("b");
                // Bound to a list of fields, the combo lists both and shows the one equal to the
                // field's value; choosing index 0 writes a to the field.
                combo.Bind(field, new List<FieldBase> { new FieldString("a"), new FieldString("b") });
                Assert.Equal(2, combo.Items.Count);
                Assert.Equal("b", combo.Text);
                combo.SelectedIndex = 0;
                Assert.Equal("a", field.DisplayValue);
            }
        }

        [Fact]
        public void ComboBoxBoundToKeyItemsShowsTextAndWritesKey()
        {
            using (ControlComboBox combo = new ControlComboBox())
            {
                FieldString field = new FieldString("2");
                var items = new List<FieldKeyItem>
                {
                    new FieldKeyItem(new FieldString("one"), new FieldString("1")),
                    new FieldKeyItem(new FieldString("two"), new FieldString("2")),
                };
                // With key items the combo shows each item's text but writes its key: it shows two
                // for 2, and choosing the first item writes 1.
                combo.Bind(field, items);
                Assert.Equal("two", combo.Text);
                combo.SelectedIndex = 0;
                Assert.Equal("1", field.DisplayValue);

                // A value with no matching key leaves nothing selected.
                field.DisplayValue = "9";
                combo.LoadData();
                Assert.Equal(-1, combo.SelectedIndex);

                // ReadOnly disables the combo, and after binding again, Disable leaves it
                // disabled.
                combo.ReadOnly = true;
                Assert.False(combo.Enabled);
                combo.Bind(field, items);
                combo.Disable();
                Assert.False(combo.Enabled);

                // Back to a free choice: the style's new edit box is hidden while the box paints its text.
                using (Form form = new Form())
                {
                    form.Controls.Add(combo);
                    form.Show();
                    combo.Bind(field, new List<FieldBase> { new FieldString("a") });
                    // The combo's inner edit control is read by reflection from ComboBox's
                    // non-public textbox_ctrl field.
                    Control edit = (Control)typeof(ComboBox).GetField("textbox_ctrl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(combo);
                    Assert.False(edit.Visible);
                    form.Close();
                }
            }
        }

        [Fact]
        public void CheckBoxBoundBothWays()
        {
            using (UserControlCheckBox box = new UserControlCheckBox())
            {
                FieldBool field = new FieldBool(true);
                // Bind checks the box from the field, and unchecking the box writes false back.
                box.Bind(field);
                Assert.True(box.Checked);
                box.Checked = false;
                Assert.False(field.Value);
            }
        }

        [Fact]
        public void GroupBoxReadsAndSetsItsRadioButtons()
        {
            using (ControlGroupBox group = new ControlGroupBox())
            {
                var first = new UserControlRadioButton { Value = 1 };
                var second = new UserControlRadioButton { Value = 2 };
                group.Controls.Add(first);
                group.Controls.Add(second);
                int changes = 0;
                group.CheckedChanged += (sender, e) => changes++;

                // With no button checked, GetValue returns false and 0.
                Assert.False(group.GetValue(out short none));
                Assert.Equal(0, none);

                // SetValue checks the button with that Value without raising CheckedChanged, and
                // returns false when no button has the Value.
                Assert.True(group.SetValue(2));
                Assert.True(second.Checked);
                Assert.Equal(0, changes);
                Assert.False(group.SetValue(7));

                // A click on a button does raise CheckedChanged, once, and unchecks the other
                // button.
                first.PerformClick();
                Assert.True(group.GetValue(out short value));
                Assert.Equal(1, value);
                Assert.False(second.Checked);
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void ListBoxSelectsTheFieldsItemAndWritesTheSelection()
        {
            using (Form form = new Form())
            using (UserControlListBox list = new UserControlListBox())
            {
                form.Controls.Add(list);
                form.Show();
                FieldString field = new FieldString("b");
                var choices = new List<FieldBase> { new FieldString("a"), new FieldString("b") };
                list.Bind(field, choices);
                // Bind selects the choice whose value equals the field's.
                Assert.Same(choices[1], list.SelectedField);

                list.ListView.Items[0].Selected = true;
                list.ListView.Items[1].Selected = false;
                // The new selection is written to the field once the message pump has run.
                Ui.Pump();
                Assert.Equal("a", field.DisplayValue);

                string edited = null;
                var edit = new LabelEditEventArgs(0, "renamed");
                // OnAfterLabelEdit is invoked through reflection; with no AfterLabelEdit handler
                // subscribed, the edit is cancelled.
                typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list.ListView, new object[] { edit });
                Assert.True(edit.CancelEdit);
                // The handler receives the edited field, still showing a, and the new text, and
                // returning true accepts the edit.
                list.AfterLabelEdit += (edField, text) => { edited = edField.DisplayValue + ">" + text; return true; };
                edit = new LabelEditEventArgs(0, "renamed");
                typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list.ListView, new object[] { edit });
                Assert.False(edit.CancelEdit);
                Assert.Equal("a>renamed", edited);

                // DeleteItem leaves one of the two items, and AddNewItem brings the count back to
                // two.
                list.DeleteItem();
                Assert.Single(list.ListView.Items);
                list.AddNewItem("new");
                Assert.Equal(2, list.ListView.Items.Count);
                form.Close();
            }
        }

        [Fact]
        public void ListBoxWithKeyItemsWritesTheKey()
        {
            using (Form form = new Form())
            using (UserControlListBox list = new UserControlListBox())
            {
                form.Controls.Add(list);
                form.Show();
                FieldString field = new FieldString("x");
                list.Bind(field, new List<FieldKeyItem>
                {
                    new FieldKeyItem(new FieldString("one"), new FieldString("1")),
                    new FieldKeyItem(new FieldString("two"), new FieldString("2")),
                });
                // x matches no key, so nothing is selected, and label editing is off for key
                // items.
                Assert.Null(list.SelectedField);
                Assert.False(list.ListView.LabelEdit);
                // Selecting the second item writes its key, 2, to the field, and SelectedField
                // also reads 2.
                list.ListView.Items[1].Selected = true;
                Assert.Equal("2", field.DisplayValue);
                Assert.Equal("2", list.SelectedField.DisplayValue);
            }
        }

        [Fact]
        public void LabeledControlsOfOneGroupLineUpAtTheWidestLabel()
        {
            using (Form form = new Form())
            {
                var shortLabel = new UserControlLabeledTextBox { Width = 300 };
                var longLabel = new UserControlLabeledComboBox { Width = 300, Top = 40 };
                form.Controls.Add(shortLabel);
                form.Controls.Add(longLabel);
                shortLabel.Label = "A";
                longLabel.Label = "A much longer label";
                // Both controls join label size group 1, so their inputs start at the same X, past
                // the longer label.
                shortLabel.LabelSizeGroup = 1;
                longLabel.LabelSizeGroup = 1;

                FieldString field = new FieldString("value");
                shortLabel.Bind(field);
                Assert.Equal("value", shortLabel.Text);
                Control shortClient = shortLabel.Controls.OfType<ControlTextBox>().Single();
                Control longClient = longLabel.Controls.OfType<ControlComboBox>().Single();
                Assert.Equal(longClient.Left, shortClient.Left);
                // The input starts no further left than the long label's width minus both margins.
                Assert.True(shortClient.Left >= longLabel.LabelWidth - longLabel.MarginLeft - longLabel.MarginRight);
            }
        }

        [Fact]
        public void LabeledTextBoxSetReadOnlyGreysItsBox()
        {
            using (var labeled = new UserControlLabeledTextBox())
            {
                // Setting ReadOnly on the labeled control gives its inner ControlTextBox the
                // inactive grey background.
                labeled.ReadOnly = true;
                Control box = labeled.Controls.OfType<ControlTextBox>().Single();
                Assert.Equal(utilUI.Colors.InActiveManagerBackground, box.BackColor);
            }
        }
    }
}
