using VdcCommon;
using Microsoft.Win32;

using System.Windows.Forms;

using FlexibleMessageBoxNS;

namespace ModBuilder
{
    class Program
    {
        /// <summary>
        /// Returns 0 on success and -2 on a failed update or a dialog that is not confirmed.
        /// </summary>
        public int      LMain(string[] args, string _targetdir = null)
        {
            ConsoleHelper.Starting(args);

            using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
            {
                if (ConsoleHelper.bNoOkPrompt)
                {
                    bool   bUIPromptIsNeeded = false;
                    // In auto mode the library is copied only when the check fails and no prompt is
                    // needed. A failed check that needs the prompt falls through to the dialog.
                    if (form.GetIsCurrentUserLibraryLatest(ref bUIPromptIsNeeded))  {
                        ConsoleHelper.LogMsgLine("Current user library '" + form.userLibrary + "' is up-to-date, nothing special is needed.");
                        ConsoleHelper.Ending();
                        return 0;
                    }
                    if (!bUIPromptIsNeeded) {
                        ConsoleHelper.LogMsg("Updating user library '" + form.userLibrary + "...   ");
                        if (!form.CopyUserLibrary())                                {
                            ConsoleHelper.LogMsgLine("Error updating user library.");
                            // Returns without Ending: only the installer shows the queued messages.
                            return -2;
                        }
                        ConsoleHelper.LogMsgLine("ok.");
                        ConsoleHelper.Ending();
                        return 0;
                    }
                }

                Application.EnableVisualStyles();


                System.Windows.Forms.NativeWindow window = null;
                if (_targetdir != null)
                    window = ConsoleHelper.GetSetupMainWindow();
                // Force owned window for enabling current culture's text in the dialogs (looks better)
                if (form.ShowDialog(window) == DialogResult.OK)
                    return 0;
            }

            return -2;
        }

        public static int       Main(string[] args)
        {
            Program    prog = new Program();
            return prog.LMain(args);
        }
    }
}
