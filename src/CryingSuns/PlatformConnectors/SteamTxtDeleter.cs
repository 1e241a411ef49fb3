/*
 * Removes steam_appid.txt in built players and quits the application when the file cannot be
 * removed.
 */
using System.IO;
using UnityEngine;

namespace CryingSuns.PlatformConnectors
{
    public class SteamTxtDeleter : MonoBehaviour {

        void Awake()
        {
        }

        private void DeleteSteamAppID()
        {
            // The relative path resolves against the process working directory, and the editor is
            // excluded.
            if (!Application.isEditor && File.Exists("steam_appid.txt"))
            {
                try 
                { 
                    File.Delete("steam_appid.txt");
                }
                catch (System.Exception ex) 
                {     
                    // A failed delete is only logged; the existence check below decides the
                    // outcome.
                    Debug.Log(ex.Message); 
                }
                // Check if the file still exist
                if (File.Exists("steam_appid.txt"))
                {
                    // If the file is still present after the attempt, this logs an error and
                    // quits.
                    Debug.LogError("Cannot delete steam_appid.txt. Quitting...");
                    // Quit the game
                    Application.Quit();
                }
            }
        }

    }
}
