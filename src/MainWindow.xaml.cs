/*
 * Builds the main window of a WPF tool that opens one transaction file, lists its records and
 * extracts parts of them through four modes: by position, by record type, by field number and by
 * offset. Opening a file replaces the shared Extractor, parses the file and binds its Records to
 * the list view. Focusing one mode's input box enables that mode's button and options and clears
 * and disables the other three, so one mode is active at a time. Each extract handler passes the
 * raw box text to the Extractor, then rewrites the box with the cleaned-up value and reports
 * completion.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using GOV.CSD.ITL.NIST.Library;
using GOV.CSD.ITL.NIST.Library_AN;
using GOV.CSD.ITL.NIST.Library_AN.Records;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace AN_Extractor
{
    public partial class MainWindow
    {
        private const string DefaultAn2 = "*.an2";
        /// <summary>
        /// Pairs of label and pattern separated by pipes; the dialog starts on the first pair, All
        /// Files.
        /// </summary>
        private const string FileTypesAn2All = "All Files (*.*)|*.*|AN2 Files (*.an2)|*.an2";
        /// <summary>
        /// Replaced on every file open, so every handler works on the most recently parsed
        /// transaction.
        /// </summary>
        private Extractor _extractor;

        public MainWindow()
        {
            InitializeComponent();
            _extractor = new Extractor();
            // The output path box starts from the new Extractor's own OutputPath, so box and
            // extractor agree before any file is opened.
            TxtOutputPath.Text = _extractor.OutputPath;
            TxtSyntax.Text = "The following text input fields accept both a single value and multiple values."+Environment.NewLine+"The input fields strips out all non-numeric text."+Environment.NewLine+"For Example: \"01, 02 and 03\" and \"1, 2, 3\"  and \"1 2 3\" are all the same.";
        }

        private void BtnExtractByFieldNumber_OnClick(object sender, RoutedEventArgs e)
        {
            var specifiedType = DetermineRadioButtonState(RdioByFieldNumberSpecifiedType);
            var dataOnly = DetermineRadioButtonState(ChkBxByFieldNumberDataOnly);

            // specifiedType is false when All Records is chosen. The record-type text is passed
            // even then, and it is up to the Extractor whether to use it.
            _extractor.ExtractByFieldNumber(TxtFieldNumber.Text, TxtFieldByNumberRecordType.Text, specifiedType,
                                            dataOnly);

            // Cleanup runs only after extraction, so the Extractor gets the text as typed and the
            // user then sees the normalised form, for example "01, 02 and 03" rewritten.
            TxtFieldNumber.Text = Extractor.GetCleanedUpValue(TxtFieldNumber.Text, false);
            TxtFieldByNumberRecordType.Text = Extractor.GetCleanedUpValue(TxtFieldByNumberRecordType.Text, false);
            DisplayCompleted();
        }

        private void BtnExtractByOffset_OnClick(object sender, RoutedEventArgs e)
        {
            var byRecordType = DetermineRadioButtonState(RdioExtractByOffsetByRecordType);
            var byLength = DetermineRadioButtonState(RdioExtractByOffsetLength);

            // Only one of the record-type list and the position list is sent, and the other
            // becomes empty. The length is sent empty when Until End is chosen.
            _extractor.ExtractByOffset(byRecordType ? TxtExtractByOffsetRecordTypes.Text : String.Empty,
                                       byRecordType ? String.Empty : TxtExtractByOffsetByPosition.Text, TxtOffsetStart.Text,
                                       byLength ? TxtExtractByOffsetLength.Text : String.Empty);
            TxtExtractByOffsetRecordTypes.Text = Extractor.GetCleanedUpValue(TxtExtractByOffsetRecordTypes.Text, false);
            // The start and length boxes pass true to GetCleanedUpValue, while the list boxes pass
            // false.
            TxtOffsetStart.Text = Extractor.GetCleanedUpValue(TxtOffsetStart.Text, true);
            TxtExtractByOffsetByPosition.Text = Extractor.GetCleanedUpValue(TxtExtractByOffsetByPosition.Text, false);
            TxtExtractByOffsetLength.Text = Extractor.GetCleanedUpValue(TxtExtractByOffsetLength.Text, true);

            DisplayCompleted();
        }

        private void BtnExtractByPosition_OnClick(object sender, RoutedEventArgs e)
        {
            // The Extractor receives the raw text, and the box is rewritten afterwards.
            _extractor.ExtractByPosition(TxtPosition.Text);
            TxtPosition.Text = Extractor.GetCleanedUpValue(TxtPosition.Text, false);
            DisplayCompleted();
        }

        private void BtnExtractByRecordType_OnClick(object sender, RoutedEventArgs e)
        {
            // Choosing All sends false.
            var firstOnly = DetermineRadioButtonState(RdioByRecordFirstOnly);

            _extractor.ExtractByRecordType(TxtRecordType.Text, firstOnly);
            TxtRecordType.Text = Extractor.GetCleanedUpValue(TxtRecordType.Text, false);
            DisplayCompleted();
        }

        private void BtnOpenFile_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = FileIO.OpenFileDialog(false, DefaultAn2,
                                                       FileTypesAn2All);
            var res = dlg.ShowDialog();
            // Cancelling leaves the current Extractor, its records and the list untouched.
            if (res != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            SetImageViewToDefault();

            // A new extractor is built for each opened file so records from the previous
            // transaction are not kept. It keeps the output path that TxtOutputPath shows.
            _extractor = new Extractor { OutputPath = TxtOutputPath.Text };
            _extractor.Parse(dlg.FileName);

            TxtCurrentTransactionPath.Text = dlg.FileName;

            // Only the four entry boxes are enabled; focusing one of them is what enables its
            // mode.
            UI.EnableElement(TxtPosition);
            UI.EnableElement(TxtRecordType);
            UI.EnableElement(TxtFieldNumber);
            UI.EnableElement(TxtOffsetStart);

            // Resetting every mode clears values typed for the previous file and leaves all
            // extract buttons disabled until a box gets focus.
            DisableByFieldNumber();
            DisableByOffset();
            DisableByPosition();
            DisableByRecordType();

            // The list's order must match the Extractor's record order, because the selection
            // handler passes SelectedIndex back to the Extractor.
            LstVwVisualRepresentation.ItemsSource = _extractor.Records;
        }

        private void BtnSelectOutputPath_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = FileIO.OpenFolderDialog();

            var res = dlg.ShowDialog();

            // A folder that no longer exists is ignored as if the dialog were cancelled.
            if (res != System.Windows.Forms.DialogResult.OK || !Directory.Exists(dlg.SelectedPath))
            {
                return;
            }

            // The path is set on the current Extractor now, and the next file open copies it again
            // from TxtOutputPath.
            _extractor.OutputPath = dlg.SelectedPath;
            TxtOutputPath.Text = _extractor.OutputPath;
        }

        /// <summary>
        /// Accepts any ToggleButton, so it serves check boxes as well as radio buttons. A null
        /// IsChecked, the indeterminate state, counts as false.
        /// </summary>
        private static bool DetermineRadioButtonState(ToggleButton input)
        {
            return input.IsChecked.HasValue && input.IsChecked.Value;
        }

        private void DisableByFieldNumber()
        {
            TxtFieldNumber.Text = String.Empty;
            TxtFieldByNumberRecordType.Text = String.Empty;

            // The options are set before the controls are disabled because setting them can raise
            // Checked handlers that enable text boxes. The DisableElement calls that follow switch
            // those boxes off again.
            RdioByFieldNumberAllRecords.IsChecked = true;

            ChkBxByFieldNumberDataOnly.IsChecked = true;

            UI.DisableElement(BtnExtractByFieldNumber);
            UI.DisableElement(RdioByFieldNumberAllRecords);
            UI.DisableElement(RdioByFieldNumberSpecifiedType);
            UI.DisableElement(ChkBxByFieldNumberDataOnly);
            UI.DisableElement(TxtFieldByNumberRecordType);
        }

        private void DisableByOffset()
        {
            TxtOffsetStart.Text = String.Empty;
            TxtExtractByOffsetByPosition.Text = String.Empty;
            TxtExtractByOffsetLength.Text = String.Empty;
            
            TxtExtractByOffsetRecordTypes.Text = String.Empty;

            // Both defaults are set before the DisableElement calls below, so a text box enabled
            // by a Checked handler here still ends up disabled.
            RdioExtractByOffsetByPosition.IsChecked = true;
            RdioExtractByOffsetUntilEnd.IsChecked = true;

            UI.DisableElement(BtnExtractByOffset);
            UI.DisableElement(RdioExtractByOffsetUntilEnd);
            UI.DisableElement(RdioExtractByOffsetLength);
            UI.DisableElement(RdioExtractByOffsetByPosition);
            UI.DisableElement(RdioExtractByOffsetByRecordType);
            UI.DisableElement(TxtExtractByOffsetByPosition);
            UI.DisableElement(TxtExtractByOffsetLength);
            UI.DisableElement(TxtExtractByOffsetRecordTypes);
        }

        private void DisableByPosition()
        {
            UI.DisableElement(BtnExtractByPosition);
            TxtPosition.Text = String.Empty;
        }

        private void DisableByRecordType()
        {
            TxtRecordType.Text = String.Empty;

            RdioByRecordFirstOnly.IsChecked = true;

            UI.DisableElement(BtnExtractByRecordType);
            UI.DisableElement(RdioByRecordAll);
            UI.DisableElement(RdioByRecordFirstOnly);
        }

        /// <summary>
        /// Every extract handler calls this once its Extractor call returns.
        /// </summary>
        private static void DisplayCompleted()
        {
            UI.AlertUser("Completed", "Extraction Completed");
        }

        private static void DisplayFailed()
        {
            UI.AlertUser("Failed", "Extraction Failed");
        }

        private void EnableByFieldNumber()
        {
            UI.EnableElement(BtnExtractByFieldNumber);
            UI.EnableElement(RdioByFieldNumberAllRecords);
            UI.EnableElement(RdioByFieldNumberSpecifiedType);
            UI.EnableElement(ChkBxByFieldNumberDataOnly);
        }

        /// <summary>
        /// The position box is enabled here only while By Position is checked, as DisableByOffset
        /// leaves it, so focusing the start box again after choosing By Record Type leaves it off.
        /// The length and record-type boxes follow their options' Checked handlers.
        /// </summary>
        private void EnableByOffset()
        {
            UI.EnableElement(BtnExtractByOffset);
            UI.EnableElement(RdioExtractByOffsetUntilEnd);
            UI.EnableElement(RdioExtractByOffsetLength);
            UI.EnableElement(RdioExtractByOffsetByPosition);
            UI.EnableElement(RdioExtractByOffsetByRecordType);
            if (DetermineRadioButtonState(RdioExtractByOffsetByPosition))
            {
                UI.EnableElement(TxtExtractByOffsetByPosition);
            }
        }

        private void EnableByPosition()
        {
            UI.EnableElement(BtnExtractByPosition);
        }

        private void EnableByRecordType()
        {
            UI.EnableElement(BtnExtractByRecordType);
            UI.EnableElement(RdioByRecordAll);
            UI.EnableElement(RdioByRecordFirstOnly);
        }

        /// <summary>
        /// A selection that is not a MetaDataRecord, or no selection at all, leaves the current
        /// preview as it is.
        /// </summary>
        private void LstVwVisualRepresentation_OnSelected(object sender, RoutedEventArgs e)
        {
            var mdr = LstVwVisualRepresentation.SelectedItem as MetaDataRecord;
            if (mdr == null)
            {
                return;
            }

            var image = _extractor.AttemptToGetImage(LstVwVisualRepresentation.SelectedIndex);
            if (image == null)
            {
                // Records the Extractor cannot turn into an image show the placeholder instead of
                // the previous record's image.
                SetImageViewToDefault();
                return;
            }

            ImgView.Source = image;
        }

        /// <summary>
        /// Each of these Checked and Unchecked handlers re-reads IsChecked instead of trusting the
        /// event, so only the actual state decides whether its text box is enabled.
        /// </summary>
        private void RdioByFieldNumberSpecifiedType_Checked(object sender, RoutedEventArgs e)
        {
            if (DetermineRadioButtonState(RdioByFieldNumberSpecifiedType))
            {
                UI.EnableElement(TxtFieldByNumberRecordType);
            }
        }

        private void RdioByFieldNumberSpecifiedType_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!DetermineRadioButtonState(RdioByFieldNumberSpecifiedType))
            {
                UI.DisableElement(TxtFieldByNumberRecordType);
            }
        }

        private void RdioExtractByOffsetByPosition_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DetermineRadioButtonState(RdioExtractByOffsetByPosition))
            {
                UI.EnableElement(TxtExtractByOffsetByPosition);
            }
        }

        private void RdioExtractByOffsetByPosition_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (!DetermineRadioButtonState(RdioExtractByOffsetByPosition))
            {
                UI.DisableElement(TxtExtractByOffsetByPosition);
            }
        }

        private void RdioExtractByOffsetByRecordType_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DetermineRadioButtonState(RdioExtractByOffsetByRecordType))
            {
                UI.EnableElement(TxtExtractByOffsetRecordTypes);
            }
        }

        private void RdioExtractByOffsetByRecordType_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (!DetermineRadioButtonState(RdioExtractByOffsetByRecordType))
            {
                UI.DisableElement(TxtExtractByOffsetRecordTypes);
            }
        }

        private void RdioExtractByOffsetLength_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DetermineRadioButtonState(RdioExtractByOffsetLength))
            {
                UI.EnableElement(TxtExtractByOffsetLength);
            }
        }

        private void RdioExtractByOffsetLength_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (!DetermineRadioButtonState(RdioExtractByOffsetLength))
            {
                UI.DisableElement(TxtExtractByOffsetLength);
            }
        }

        /// <summary>
        /// Loads the placeholder image from the application's own resources through a pack URI. It
        /// is used on file open and for records without an image.
        /// </summary>
        private void SetImageViewToDefault()
        {
            ImgView.Source =
                (new ImageSourceConverter().ConvertFromString(@"pack://application:,,,/AN_Extractor;component/Images/nopreview.png")) as
                ImageSource;
        }

        /// <summary>
        /// Enables field-number mode and clears and disables the other three modes. The Disable
        /// methods touch none of this mode's controls, so the order of the calls does not matter.
        /// </summary>
        private void TxtFieldNumber_GotFocus(object sender, RoutedEventArgs e)
        {
            DisableByPosition();
            DisableByRecordType();
            EnableByFieldNumber();
            DisableByOffset();
        }

        /// <summary>
        /// EnableByOffset runs first, but none of the Disable calls below touch the offset
        /// controls, so they leave it as set.
        /// </summary>
        private void TxtOffsetStart_OnGotFocus(object sender, RoutedEventArgs e)
        {
            EnableByOffset();
            DisableByPosition();
            DisableByFieldNumber();
            DisableByRecordType();
        }

        private void TxtPosition_GotFocus(object sender, RoutedEventArgs e)
        {
            EnableByPosition();
            DisableByRecordType();
            DisableByFieldNumber();
            DisableByOffset();
        }

        private void TxtRecordType_GotFocus(object sender, RoutedEventArgs e)
        {
            DisableByPosition();
            EnableByRecordType();
            DisableByFieldNumber();
            DisableByOffset();
        }
    }

    /// <summary>
    /// Wraps a parsed record with its position for display in the record list. Overview supplies
    /// the text shown for each item.
    /// </summary>
    public class MetaDataRecord
    {
        public MetaDataRecord(TraditionalRecord rec, int index)
        {
            Record = rec;
            Index = index;
        }

        public TraditionalRecord Record { get; set; }

        /// <summary>
        /// Builds one line each for position, record type, byte count and field count, followed by
        /// a blank line. For example, index 3 with 1 field and 5000 data bytes gives "Position 3",
        /// the record type line, "5000 Bytes" and "1 Field".
        /// </summary>
        public string Overview
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendLine(String.Format("Position {0}", Index));
                sb.AppendLine(String.Format("Record Type {0}", Record.RecordType));
                // The counts are cast to uint only for DeterminePlural; the number shown is the
                // original count.
                sb.AppendLine(String.Format("{0} {1}", Record.Data.Length,
                                            DeterminePlural((uint) (Record.Data.Length), "Byte")));
                sb.AppendLine(String.Format("{0} {1}", Record.Fields.Count,
                                            DeterminePlural((uint) (Record.Fields.Count), "Field")));
                sb.AppendLine();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Set only through the constructor and read only by Overview.
        /// </summary>
        private int Index { get; set; }


        /// <summary>
        /// Only a count of exactly 1 keeps the singular, so 0 gives "Bytes" and 1 gives "Byte".
        /// </summary>
        private static string DeterminePlural(uint count, string word)
        {
            return count == 1 ? word : String.Format("{0}s", word);
        }
    }
}
