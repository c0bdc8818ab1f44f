using System;
using System.IO;
using QuavaVex.Services;
using UnityEngine;

namespace ServicesAndManagers
{
    /// <summary>
    /// Writes the ErrorInformer log to a file in the player's data folder, replacing the last one.
    /// </summary>
    public class LogFileManager : SingletonMonoBehaviour<LogFileManager>
    {
        [SerializeField] private string logFileName = "RaceHubLog.txt";

        public string LogFilePath => Path.Combine(Application.persistentDataPath, logFileName);

        public void WriteLogFile()
        {
            try
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllLines(LogFilePath, ErrorInformer.GetLog());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
