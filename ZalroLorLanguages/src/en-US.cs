/*
 * Tags the assembly with the name of the language it carries, and exposes that language's
 * interface text as a WPF ResourceDictionary keyed by string identifiers. The assembly attribute
 * lets a caller read the language name from assembly metadata without touching the Language class,
 * while Language.LanguageName returns the same text directly. The dictionary is built on the first
 * read of LanguageResDir and the same instance is handed back afterwards, so every reader shares
 * it and sees any change another reader makes to it.
 */
#region Using directives

using System;
using System.Windows;

#endregion

[assembly: ZalroLor.Languages.AssemblyLanguage("English")]

namespace ZalroLor.Languages
{
    /// <summary>
    /// Limited to assemblies; with AllowMultiple left at its default of false, an assembly carries
    /// at most one instance, read back through reflection on the assembly's attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyLanguageAttribute : Attribute
    {
        /// <summary>
        /// Stores the given name as it is; null or empty text is accepted without a check.
        /// </summary>
        public AssemblyLanguageAttribute(string languageName)
        {
            LanguageName = languageName;
        }

        /// <summary>
        /// The private setter means the value is fixed once the constructor has run.
        /// </summary>
        public string LanguageName { get; private set; }
    }

    /// <summary>
    /// Static holder for the language name and its string table; it keeps no other state.
    /// </summary>
    public static class Language
    {
        #region Static methods

        /// <summary>
        /// Returns the same literal as the assembly attribute and the "LanguageName" entry in the
        /// dictionary, so all three must change together when the text changes.
        /// </summary>
        public static string LanguageName
        {
            get
            {
                return "English";
            }
        }

        /// <summary>
        /// Backing field for the lazily built dictionary; it stays null until LanguageResDir is
        /// first read.
        /// </summary>
        private static ResourceDictionary _languageResDir;
        public static ResourceDictionary LanguageResDir
        {
            get
            {
                // The null check means the table is built once; later reads go straight to the
                // return.
                if (_languageResDir == null)
                {
                    // The field is assigned before any entries are added, so if an Add call threw,
                    // the field would already hold the dictionary and later reads would get it
                    // with only the entries added before that point.
                    _languageResDir = new ResourceDictionary();
                    // Keys must be unique, since Add throws on a key that is already present, so a
                    // new entry needs a key not used anywhere below. Lookups match the exact key
                    // string, so code reading these resources must use the spelling given here.
                    _languageResDir.Add("LanguageName", "English");
                    _languageResDir.Add("BottomMostStr", "Bottom Most");
                    _languageResDir.Add("BrushWeightButtonContentStr", "Weight");
                    _languageResDir.Add("ChangeButtonContentStr", "Modify folder");
                    _languageResDir.Add("DefImageDirTitleStr", "Save image to the following folder:");
                    _languageResDir.Add("EditImageStr", "Edit");
                    _languageResDir.Add("OpenInstructionsContentStr", "Instructions");
                    _languageResDir.Add("PauseAudioButtonContentStr", "Paused");
                    _languageResDir.Add("DefLanguageTitleStr", "Default language");
                    _languageResDir.Add("LanguageManagerStr", "Language:");
                    _languageResDir.Add("AdJustImageStoreDirContentStr", "Modify the storage directory and restart the program.Yes or No?");
                    _languageResDir.Add("PrintButtonContentStr", "Print");
                    _languageResDir.Add("SheetUnitStr", "sheet");
                    _languageResDir.Add("ChangePatientButtonContentStr", "Done change");
                    _languageResDir.Add("GoBackButtonContentStr", "Return");
                    _languageResDir.Add("UpdateFileNotFoundContentStr", "The update software not exist");
                    _languageResDir.Add("PeopleUnitStr", "People");
                    _languageResDir.Add("GotoTopImageStr", "GoTop");
                    _languageResDir.Add("TimeOutContentStr", "Timeout");
                    _languageResDir.Add("LanguageManagerTitleStr", "The settings of language manager");
                    _languageResDir.Add("EmptyListContentStr", "Empty list");
                    _languageResDir.Add("EditPatientInfoWindowTitleStr", "Edit patient information");
                    _languageResDir.Add("RevocationButtonContentStr", "Cancel");
                    _languageResDir.Add("CurProgramVersionStr", "Current version:");
                    _languageResDir.Add("StopWaveStr", "Stop");
                    _languageResDir.Add("PrintWindowTitleStr", "Print");
                    _languageResDir.Add("AboutButtonContentStr", "About");
                    _languageResDir.Add("PlayAudioButtonContentStr", "Playing");
                    _languageResDir.Add("SortButtonContentStr", "Joint");
                    _languageResDir.Add("SettingButtonContentStr", "Settings");
                    _languageResDir.Add("PreImageStr", "Pre");
                    _languageResDir.Add("UnContentCameraContentStr", "Not find supporting device");
                    _languageResDir.Add("BrushColorButtonContentStr", "Color");
                    _languageResDir.Add("TopMostStr", "Top Most");
                    _languageResDir.Add("SaveAsButtonContentStr", "Save as");
                    _languageResDir.Add("SettingWindowTitleStr", "Settings");
                    _languageResDir.Add("UpdateManagerStr", "Update:");
                    _languageResDir.Add("PatientNameStr", "Patient name：");
                    _languageResDir.Add("PlayWaveStr", "Play");
                    _languageResDir.Add("BrushButtonContentStr", "Brush");
                    _languageResDir.Add("DeleteButtonContentStr", "Delete");
                    _languageResDir.Add("SaveButtonContentStr", "Save");
                    _languageResDir.Add("IsShareInContentStr", "Allow shared Doctor computer desktop");
                    _languageResDir.Add("VideoManagerStr", "Video:");
                    _languageResDir.Add("ImageDirManagerStr", "Folder:");
                    _languageResDir.Add("AddPatientButtonContentStr", "New patient");
                    _languageResDir.Add("TotalOfImagesStr", "total of images:");
                    _languageResDir.Add("DeleteImageStr", "Delete");
                    _languageResDir.Add("AboutWindowTitleStr", "About");
                    _languageResDir.Add("CheckButtonContentStr", "Update");
                    _languageResDir.Add("RrocrdTimeOutContentStr", "Delay stop:");
                    _languageResDir.Add("AudioManagerStr", "Audio:");
                    _languageResDir.Add("CoverSaveButtonContentStr", "Coverage picture");
                    _languageResDir.Add("ImageDirManagerTitleStr", "The settings of folder manager");
                    _languageResDir.Add("CursorButtonContentStr", "Cursor");
                    _languageResDir.Add("MergeSaveButtonContentStr", "Merge save");
                    _languageResDir.Add("DefIPTitleStr", "Local IP：");
                    _languageResDir.Add("DefCareamTitleStr", "The default device:");
                    _languageResDir.Add("ImageAttributeWindowTitleStr", "Image attribute");
                    _languageResDir.Add("EmptyRecordContentStr", "Empty record");
                    _languageResDir.Add("MinimizeButtonContentStr", "Minimize");
                    _languageResDir.Add("TotalOfPatientsStr", "Number of Patient：");
                    _languageResDir.Add("VideoManagerTitleStr", "The settings of video manager");
                    _languageResDir.Add("ColseButtonContentStr", "Close");
                    _languageResDir.Add("TimeOutUnitContentStr", "Second");
                    _languageResDir.Add("AutoRecordContentStr", "Automatic recording");
                    _languageResDir.Add("IsShareImageDirContentStr", "Shared image folder to other user");
                    _languageResDir.Add("IsTimeOutHiddenSidebarContentStr", "Timeout hides the sidebar");
                    _languageResDir.Add("GotoEndImageStr", "GoEnd");
                    _languageResDir.Add("IsShowVideoByFullScreenContentStr", "The video show by ratio");
                    _languageResDir.Add("VideoBrightContentStr", "Video brightness:");
                    _languageResDir.Add("NextImageStr", "Next");
                    _languageResDir.Add("MainWindowTitleStr", "jallaFen Endoscope");
                    _languageResDir.Add("RecordButtonContentStr", "Record");
                    _languageResDir.Add("AudioManagerTitleStr", "The settings of audio manager");
                    // New strings can go after this entry, still inside the null check, so that
                    // they are added only once.
                    _languageResDir.Add("UpdateManagerTitleStr", "The settings of update manager");                 
                }
                // Returns the shared field itself, so callers that merge it into application
                // resources or edit it all act on the one table.
                return _languageResDir;
            }
        }

        #endregion
    }

}
