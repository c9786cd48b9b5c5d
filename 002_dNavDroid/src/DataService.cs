/*
 * Provides Android-specific storage helpers. It opens the app's encrypted SQLite database in the
 * personal folder and launches the system date settings screen. It also collects and deletes crash
 * log files named dNavDroidCrash1.log through dNavDroidCrash9.log. The tuples returned by
 * GetFatalErrorMessageFileContents hold full paths in Item1, which is what
 * DeleteFatalErrorMessageFiless expects back.
 */
using dNav;
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using SQLite;
using Xamarin.Forms;

namespace dNav.Droid
{
    public class DataService : dNav.Interfaces.IDataService
    {
        private const string FileNameTemplate = "dNavDroidCrash{0}.log";
        private const int FirstFileNmber = 1;
        private const int LastFileNumber = 9;

        /// <summary>
        /// Each call opens a new connection that the caller owns. The true argument stores DateTime
        /// values as ticks, and key is passed as the database encryption key.
        /// </summary>
        public SQLiteConnection GetConnection(string key)
        {
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            documentsPath = Path.Combine(documentsPath, Constants.SQLiteDatabaseFilename);

            SQLiteConnectionString cstr = new SQLiteConnectionString(documentsPath, true, key);
            var conn = new SQLiteConnection(cstr);
            return conn;
        }

        public bool OpenSetTimeDialog()
        {
            Intent intent = new Intent("android.settings.DATE_SETTINGS");
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            var context = Android.App.Application.Context;
            context.StartActivity(intent);

            return true;
        }

        /// <summary>
        /// Checks every numbered file from 1 to 9 and skips missing ones, so the list can be empty.
        /// Each entry pairs a full path with that file's whole text.
        /// </summary>
        public List<Tuple<string, string>> GetFatalErrorMessageFileContents()
        {
            List<Tuple<string, string>> retList = new List<Tuple<string, string>>();

            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            for (int filenumber = FirstFileNmber; filenumber <= LastFileNumber; filenumber++)
            {
                string fileName = String.Format(FileNameTemplate, filenumber);
                string fullPath = Path.Combine(documentsPath, fileName);
                if (File.Exists(fullPath))
                {
                    //Load File contents
                    string messages = File.ReadAllText(fullPath);
                    Tuple<string, string> fileContent = new Tuple<string, string>(fullPath, messages);
                    retList.Add(fileContent);
                }
            }

            return retList;
        }

        public void DeleteFatalErrorMessageFiless(List<Tuple<string, string>> filesToDelete)
        {
            foreach (Tuple<string, string> tup in filesToDelete)
            {
                // Paths that no longer exist are skipped, so passing the same list twice is
                // harmless.
                if (File.Exists(tup.Item1))
                {
                    File.Delete(tup.Item1);
                }
            }
        }
    }
}
