/*
 * Keeps the automatic Google sign-in preference and persists it in a small binary file under the
 * app's persistent data path. The lazy singleton reads the file once in its constructor.
 * SetSignedIn marks a value as stored, updates it in memory and rewrites the file. The layout is a
 * version int followed by the two bools in the order serialize writes them, and deserialize reads
 * them back only when the version is 1.
 */
using UnityEngine;
using System.IO;

namespace aldetor
{
	public class GooglePlaySettingsManager
	{
        static GooglePlaySettingsManager instance;
        bool hasStoredGoogleSignIn = false;
        bool signInAutomatic = true;
        private GooglePlaySettingsManager()
        {
            this.readFile();
        }

        public static GooglePlaySettingsManager Instance 
        {
            get 
            {
                if (instance == null)
                {
                    instance = new GooglePlaySettingsManager();
                }
                return instance;
            }
        }

        public bool IsAutoSignIn
        {
            get
            {
                 // With no file, or a file of another version, hasStoredGoogleSignIn stays false
                 // and the property returns true.
                 if (!hasStoredGoogleSignIn)
                {
                    Debug.Log("Check Google Auto Sign in: default true");
                    return true;
                }
                Debug.Log("Check Google Auto Sign in: stored " + hasStoredGoogleSignIn);
                return signInAutomatic;
            }
        }

        public void SetSignedIn(bool _val)
        {
            this.hasStoredGoogleSignIn = true;
            this.signInAutomatic = _val;
            this.saveFile();
        }

        string getFileName()
        {
            return Application.persistentDataPath + "/gpgs_settings.dat";
        }

        void serialize(DataStream _stream)
        {
            const int STREAM_VERSION = 1;
            _stream.Write(STREAM_VERSION);
            _stream.Write(this.hasStoredGoogleSignIn);
            _stream.Write(this.signInAutomatic);
        }

        void deserialize(DataStream _stream)
        {
            int version = _stream.ReadInt();
            // Any other version leaves both fields at their initial values (false, true), which
            // IsAutoSignIn treats as nothing stored.
            if (version == 1)
            {
                this.hasStoredGoogleSignIn = _stream.ReadBool();
                this.signInAutomatic = _stream.ReadBool();
            }
        }

        private void saveFile()
        {
            FileStream fileStream = File.OpenWrite(this.getFileName());
            DataStream memoryStream = new DataStream(fileStream);

            this.serialize(memoryStream);

            fileStream.Close();
        }

        private void readFile()
        {
            string file = this.getFileName();
            if (File.Exists(file))
            {
                FileStream fileStream = File.OpenRead(file);
                if (fileStream.CanRead)
                {
                    DataStream memoryStream = new DataStream(fileStream);
                    this.deserialize(memoryStream);
                }
                
                fileStream.Close();
            }
        }
    }
}
