/*
 * Keeps a player's progress in a BinarySavedata object, writes it to and reads it from a local
 * binary file, and exchanges scores, money, times and level progress with an online score service
 * over HTTP. Zone names become array rows through the shared static zones table, which most
 * methods clear and refill first because FillZones throws on repeated keys. DownloadSavegame and
 * the Submit methods block and read the answer at once, while GetTop5 and SubmitData download into
 * temp files asynchronously, guarded by the shared downloading flag and finished by client_GotTop
 * or client_GotFile. A failed blocking request shows a warning and sets Game1.HasInternet to
 * false, so later online calls skip their requests.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Net;
using System.Xml;
using System.ComponentModel;

namespace Soldavia
{
	/// <summary>
	/// Contains a set of methods to save and load game savedata
	/// </summary>
	public class Savegame
	{   
        /// <summary>
        /// Maps a case-sensitive zone name to its row in data.times and its slot in data.scores,
        /// e.g. "Forest" to 3; every static method shares this one table.
        /// </summary>
        public static Dictionary<String, byte> zones = new Dictionary<string, byte>();
        /// <summary>
        /// Latest top-five result as first attribute value to time, replaced as a whole by
        /// client_GotTop when a GetTop5 download finishes.
        /// </summary>
        public static Dictionary<String, Single> top5 = new Dictionary<string, float>();
        private const int VERSION = 1;
        private static WebClient client;
        /// <summary>
        /// True while a GetTop5 or SubmitData download is running; both refuse to start another
        /// until a completion handler clears it.
        /// </summary>
        private static bool downloading = false;
        /// <summary>
        /// Tells client_GotFile which download finished; only "gz_data_submit" makes it release the
        /// busy state.
        /// </summary>
        private static string lastFileDownloaded = "";
		private string path = "";
        private Dictionary<String, int> lastTop5 = new Dictionary<string, int>();

		public Savegame(string FileName) // create a savegame with a set path
		{
			path = FileName;
			// The table is cleared first because FillZones uses Dictionary.Add, which throws
			// ArgumentException on a key that is already present.
			zones.Clear();
			FillZones();
		}

        /// <summary>
        /// Adds the ten zone names with indexes 0 to 9; calling it twice without clearing throws,
        /// so callers pair it with zones.Clear().
        /// </summary>
        public static void FillZones()
        {
            zones.Add("Architect", 0);
            zones.Add("Castle", 1);
            zones.Add("City", 2);
            zones.Add("Forest", 3);
            zones.Add("Ice", 4);
            zones.Add("Lava", 5);
            zones.Add("Rain", 6);
            zones.Add("Space", 7);
            zones.Add("Tropical", 8);
            zones.Add("Virtual", 9);
        }

        /// <summary>
        /// Writes the ten zone names in lowercase, each followed by ", ", to the debug output, e.g.
        /// "architect, castle, ... virtual, " with a trailing separator.
        /// </summary>
        public static void GEN_DEC_SQL()
        {
            List<String> zoneNames = new List<string>();
            zoneNames.Add("Architect");
            zoneNames.Add("Castle");
            zoneNames.Add("City");
            zoneNames.Add("Forest");
            zoneNames.Add("Ice");
            zoneNames.Add("Lava");
            zoneNames.Add("Rain");
            zoneNames.Add("Space");
            zoneNames.Add("Tropical");
            zoneNames.Add("Virtual");

            string output = "";

            for(int i = 0; i < 10; i++)
            {
                output += zoneNames[i].ToLower() + ", ";
            }   
            Debug.WriteLine(output);
        }

        /// <summary>
        /// Packs the four skin choices into one ';'-separated string, e.g. 2, 1, 0, 3 becomes
        /// "2;1;0;3", the form LoadSkin splits apart.
        /// </summary>
        public static void SaveSkin(BinarySavedata data, int accNum, int eyeNum, int mouthNum, int colorNum)
        {
            data.skin = accNum + ";" + eyeNum + ";" + mouthNum + ";" + colorNum;
        }

        public static void LoadSkin(BinarySavedata data, out int accNum, out int eyeNum, out int mouthNum, out int colorNum)
        {
            // Every output starts at 0, so a skin string without exactly four fields yields all
            // zeros plus a log warning.
            accNum = 0; eyeNum = 0; mouthNum = 0; colorNum = 0;
            string[] parse = data.skin.Split(';');
            if (parse.GetLength(0) == 4)
            {
                // Convert.ToInt32 throws FormatException on a non-numeric field; nothing here
                // catches it.
                accNum = Convert.ToInt32(parse[0]);
                eyeNum = Convert.ToInt32(parse[1]);
                mouthNum = Convert.ToInt32(parse[2]);
                colorNum = Convert.ToInt32(parse[3]);
            }
            else
            {
                Program.log.Log("Warning: can't read skin");
            }
        }

        /// <summary>
        /// Adds the levelpassing time to the Savedata.
        /// </summary>
        /// <param name="data">The Savedata instance</param>
        /// <param name="zone">The zone name</param>
        /// <param name="level">The level number</param>
        /// <param name="time">Level passing time </param>
        public static void AddTime(BinarySavedata data, string zone, int level, float time)
        {
            //create the enum
            zones.Clear();
            FillZones();
            // Level numbers are 1-based: level 1 writes column 0. An unknown or differently cased
            // zone name throws KeyNotFoundException.
            data.times[zones[zone], level - 1] = time;
        }

        public static void DebugEnum(BinarySavedata data)
        {
            // Assumes times has at least 10 rows and 8 columns and scores at least 10 entries;
            // only positive times are printed.
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 8; j++)
                    if (data.times[i, j] > 0) Debug.WriteLine(i + " : " + j + " = " + data.times[i, j]);
                Debug.WriteLine(data.scores[i]);
            }
        }
        /// <summary>
        /// Returns a set level's time.
        /// </summary>
        /// <param name="data">The Savedata instance</param>
        /// <param name="zone">The zone name</param>
        /// <param name="level">The level number</param>
        /// <returns>Level passing time </returns>
        public static float GetTime(BinarySavedata data, string zone, int level)
        {
            zones.Clear();
            FillZones();
            // Same 1-based level to column mapping as AddTime, e.g. ("Ice", 3) reads times[4, 2].
            return data.times[zones[zone],level - 1];
        }

        /// <summary>
        /// A method, that adds up the new earned score and previous score. If there are no previously saved scores, 
        /// nothing is changed.
        /// </summary>
        /// <param name="data">The BinarySavedata instance</param>
        /// <param name="zone">The zone name</param>
        /// <param name="scoreToAdd">The score to append</param>
        public static void IncreaseScore(BinarySavedata data, string zone, int scoreToAdd)
        {
            //create the enum
            zones.Clear();
            FillZones();
            // With no scores array the call does nothing, but the zone lookup above still throws
            // for an unknown name.
            if (data.scores != null)
            {
                data.scores[zones[zone]] += scoreToAdd;

            }
        } 

        public static void IncreaseMoney(BinarySavedata data, int moneyToAdd)
        {
            data.money += moneyToAdd;
        }

        public static int GetScore(BinarySavedata data, string zone)
        {
            // Unlike the other lookups this one does not refill zones, so it needs the table
            // already filled, as the constructor and most other methods leave it.
            return data.scores[zones[zone]];
        }

        public static int GetAllScore(BinarySavedata data)
        {
            int output = 0;
            // Sums only the first ten slots, one per zone.
            for (int i = 0; i < 10; i++)
            {
                output += data.scores[i];
            }
            return output;
        }

        public static void AddMoney(BinarySavedata data, int oranges, int cherrys, int bananas)
        {
            // Oranges count 3, bananas 2 and cherries 1: 2 oranges, 1 cherry and 4 bananas add 6 +
            // 8 + 1 = 15.
            int total = oranges*3 + bananas*2 + cherrys;
            data.money += total;
            // Sends the new total, not the amount just added, when online.
            if (Game1.HasInternet) SubmitMoney(data);
        }

		/// <summary>
		/// Saves a Savedata instance to the specified path, using Stream
		/// </summary>
		/// <param name="data">the Savedata instance</param>
		/// <param name="fileName">the file path</param>
		public static void Save(BinarySavedata data, string fileName)
		{
			Stream stream = null;
			try
			{
				// BinaryFormatter writes the whole object graph, so BinarySavedata and everything
				// it holds must be serializable.
				IFormatter formatter = new BinaryFormatter(); //create the Formatter. We'll format it to binary
				// FileMode.Create overwrites an existing savegame; FileShare.None keeps others
				// from opening the file while it is written.
				stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None); //create a file stream to the output file
				formatter.Serialize(stream, data); //serialize the Savedata
			}
			catch (Exception e)
			{
				//we failed to save: tell the player, the progress is not on disk
				Program.log.Log("Error while saving: " + e.Message);
				// A failed save only logs and shows a message box; the exception does not reach
				// the caller.
				Game1.scrMgr.MsgBox.Show("Error!", "Not saved!", MsgBox.Error);
			}
			finally
			{
				//Close the file stream
                if (stream != null)
                {
                    // Closing in finally releases the file handle even when serialization fails
                    // half-way.
                    stream.Close();
                }
			}
		}

		/// <summary>
		/// Loads the selected savegame and returns a BinarySavedata instance
		/// </summary>
		/// <param name="fileName">path to the savegame</param>
		/// <returns>BinarySavedata instance</returns>
		public static BinarySavedata Load(string fileName)
		{
			Stream stream = null;
            // Stays null when opening or deserializing fails, so callers get null for a missing,
            // locked or unreadable file and must check for it.
            BinarySavedata output = null;
			try
			{
				IFormatter formatter = new BinaryFormatter();
				stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                output = (BinarySavedata)formatter.Deserialize(stream);
                Debug.WriteLine("Skindata_load: " + output.skin);

			}
            catch(Exception e)
            {
                // Failures are written only to the debug output, not to the program log.
                Debug.WriteLine(e.StackTrace);
            }
			finally
			{
                if (stream != null)
                {
                    stream.Close();
                }
			}
            return output;
		}

        public static BinarySavedata DownloadSavegame(String username)
        {
            zones.Clear();
            FillZones();
            // Starts from a fresh BinarySavedata; anything the server answer lacks keeps the
            // defaults this object was built with.
            BinarySavedata output = new BinarySavedata();
            if (Game1.HasInternet)
            {
                client = new WebClient();
                String URL = "http://scores.example/get_scores.php?name=" + username;
                Debug.WriteLine("Starting download...");
                XmlDocument document;
                try
                {
                    document = new XmlDocument();
                    Debug.WriteLine(document.InnerXml);
                    // XmlDocument.Load fetches and parses the address itself; a network or XML
                    // failure jumps to the outer handler.
                    document.Load(URL);
                    foreach (KeyValuePair<String, byte> z in zones)
                    {
                        try
                        {
                            // Each score comes from the first element named after the lowercase
                            // zone, e.g. <forest> fills scores[3]; a missing or non-numeric
                            // element only skips that zone.
                            output.scores[z.Value] = Convert.ToInt32(document.GetElementsByTagName(z.Key.ToLower())[0].InnerText);
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine("Error while reading xml: " + e.Message);
                        }
                    }
                    try
                    {
                        // Money and level progress share one try, so a bad <money> value also
                        // skips reading lvls.
                        output.money = Convert.ToInt32(document.GetElementsByTagName("money")[0].InnerText);
                        String lvls = document.GetElementsByTagName("lvls")[0].InnerText;
                        for (int i = 0; i < 10; i++)
                        {
                            // The lvls text holds one digit per zone: "3100000000" gives lvls[0] =
                            // 3 and lvls[1] = 1; fewer than ten characters stops at the first
                            // missing one.
                            output.lvls[i] = Convert.ToInt32(lvls.Substring(i, 1));

                        }

                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine("Error while reading xml: " + e.Message);
                    }

                }
                catch (Exception e)
                {
                    Program.log.Log("Internet error: " + e.Message);
                    List<string> MsgBoxContent = new List<string>();
                    MsgBoxContent.Add("No Internet");
                    MsgBoxContent.Add("connection!");
                    MsgBoxContent.Add("Certain options");
                    MsgBoxContent.Add("unavalaible.");
                    Game1.scrMgr.MsgBox.Show("No Internet!", MsgBoxContent, MsgBox.Warning);
                    // Marking the game offline and logged out makes later online calls skip their
                    // requests until something sets HasInternet again.
                    Game1.Logged = false;
                    Game1.HasInternet = false;
                }
            }
            else Program.log.Log("Warning: can't download savegame!");
            return output;
        }

        public static void SubmitScore(BinarySavedata Sdata, string zone)
        {
            zones.Clear();
            FillZones();
            byte zid = zones[zone];
            // The score is read before the online check, so an unknown zone throws even when
            // offline.
            int score = Sdata.scores[zid];
            if (Game1.HasInternet)
            {
                client = new WebClient();
                // The user name is Game1.cfg[0] and the zone is sent in the case it was passed in,
                // unlike SubmitTime, which lowercases it.
                String URL = "http://scores.example/submit_score.php?name=" + Game1.cfg[0] + "&verify=" + GenerateVerify() + "&zone=" + zone + "&score=" + score;
                Debug.WriteLine("Username: " + Game1.cfg[0]);
                try
                {
                    using (Stream data = client.OpenRead(URL))
                    {
                        StreamReader reader = new StreamReader(data);
                        // The answer is read line by line to the end and echoed only to the debug
                        // output; its content does not change any state.
                        string s = reader.ReadLine();

                        while (s != null)
                        {
                            Debug.WriteLine(s);
                            s = reader.ReadLine();
                        }
                    }
                }
                catch (Exception e)
                {
                    Program.log.Log("Internet error: " + e.Message);
                    List<string> MsgBoxContent = new List<string>();
                    MsgBoxContent.Add("No Internet");
                    MsgBoxContent.Add("connection!");
                    MsgBoxContent.Add("Certain options");
                    MsgBoxContent.Add("unavalaible.");
                    Game1.scrMgr.MsgBox.Show("No Internet!", MsgBoxContent, MsgBox.Warning);
                    Game1.Logged = false;
                    Game1.HasInternet = false;

                }
            }
        }

        public static void SubmitMoney(BinarySavedata Sdata)
        {
            zones.Clear();
            FillZones();
            if (Game1.HasInternet)
            {
                client = new WebClient();
                // Sends the stored money total; callers such as AddMoney update data.money first.
                String URL = "http://scores.example/submit_money.php?name=" + Game1.cfg[0] + "&verify=" + GenerateVerify() + "&money=" + Sdata.money;

                try
                {
                    using (Stream data = client.OpenRead(URL))
                    {
                        StreamReader reader = new StreamReader(data);
                        string s = reader.ReadLine();

                        while (s != null)
                        {
                            Debug.WriteLine(s);
                            s = reader.ReadLine();
                        }
                    }
                }
                catch (Exception e)
                {
                    List<string> MsgBoxContent = new List<string>();
                    MsgBoxContent.Add("No Internet");
                    MsgBoxContent.Add("connection!");
                    MsgBoxContent.Add("Certain options");
                    MsgBoxContent.Add("unavalaible.");
                    Game1.scrMgr.MsgBox.Show("No Internet!", MsgBoxContent, MsgBox.Warning);
                    Game1.Logged = false;
                    Game1.HasInternet = false;
                    Program.log.Log("Internet error: " + e.Message);   
                }
            }
        }

        public static void SubmitTime(BinarySavedata Sdata, string zone, int level, float time)
        {
            zones.Clear();
            FillZones();
            if (Game1.HasInternet)
            {
                client = new WebClient();
                // float.ToString uses the current culture, so a decimal comma is turned into a
                // point, e.g. "12,5" is sent as "12.5".
                string replaced = time.ToString().Replace(',', '.');
                String URL = "http://scores.example/submit_time.php?name=" + Game1.cfg[0] + "&verify=" + GenerateVerify() + "&level=" + level.ToString() + "&time=" + replaced + "&zone=" + zone.ToLower();
                Debug.WriteLine("Username: " + Game1.cfg[0]);
                try
                {
                    using (Stream data = client.OpenRead(URL))
                    {
                        StreamReader reader = new StreamReader(data);
                        string s = reader.ReadLine();

                        while (s != null)
                        {

                            s = reader.ReadLine();
                        }
                    }
                }
                catch (Exception e)
                {
                    List<string> MsgBoxContent = new List<string>();
                    MsgBoxContent.Add("No Internet");
                    MsgBoxContent.Add("connection!");
                    MsgBoxContent.Add("Certain options");
                    MsgBoxContent.Add("unavalaible.");
                    Game1.scrMgr.MsgBox.Show("No Internet!", MsgBoxContent, MsgBox.Warning);
                    Game1.Logged = false;
                    Game1.HasInternet = false;
                    Program.log.Log("Internet error: " + e.Message);


                }
            }
        }

        

        public static String GenerateVerify()
        {
            // Combines the password, the user name from Game1.cfg[0] and a fixed suffix, in that
            // order, and passes them to Game1.HashString; every submit request carries this value.
            return Game1.HashString(Game1.password + Game1.cfg[0] + "SALT_PLACEHOLDER");
        }

        public static void GetTop5(string zone, int level)
        {
            try
            {
                Debug.WriteLine("Initializing cclient");
                WebClient cclient = new WebClient();
                // Only one download may run at a time; when offline or busy the call does nothing
                // and top5 keeps its old content.
                if (Game1.HasInternet && !downloading)
                {
                    Debug.WriteLine("Addind event handler to cclient");
                    // The result is not returned: client_GotTop reads the temp file later and
                    // replaces top5.
                    cclient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_GotTop);
                    Debug.WriteLine("Starting download");
                    // The temp file name must match the one client_GotTop loads and deletes.
                    cclient.DownloadFileAsync(new Uri("http://scores.example/get_top5.php?zone=" + zone.ToLower() + "&level=" + level + "&format=xml"), Path.GetTempPath() + "\\top5.xm");
                    Debug.WriteLine("Changing vars");
                    lastFileDownloaded = "top5";
                    // The busy flag is set only after the download has started, so a throwing
                    // DownloadFileAsync leaves it false.
                    downloading = true;
                    Game1.cursor.Waiting = true;
                    
                    
                }
            
            
            }
            catch (Exception ex)
            {
                Game1.scrMgr.MsgBox.Show("Error!" + ex.Message, ex.Message, MsgBox.Error);
            }
            
            
        }

        public static void SubmitData(BinarySavedata data, string zone, int level, int score, int money, float time)
        {
            client = new WebClient();
            int zoneIndex = 0;
            // This switch has its own zone order, not the zones table: "ice" gives 1 and "castle"
            // 9, while a name not listed, such as "tropical", stays 0.
            switch(zone.ToLower())
            {
                case "ice" : zoneIndex = 1; break;
                case "lava" : zoneIndex = 2; break;
                case "space" : zoneIndex = 3; break;
                case "virtual" : zoneIndex = 4; break;
                case "architect" : zoneIndex = 5; break;
                case "rain" : zoneIndex = 6; break;
                case "city" : zoneIndex = 7; break;
                case "forest" : zoneIndex = 8; break;
                case "castle" : zoneIndex = 9; break;
            }
            // Progress rises by one only when the stored value is at most the played level: stored
            // 3 and level 3 gives 4, stored 3 and level 2 stays 3.
            if (data.lvls[zoneIndex] <= level) data.lvls[zoneIndex] ++;
            string postlvl = "";
            // All ten values are joined without separators, the one-character-per-zone layout
            // DownloadSavegame reads back.
            for (int n = 0; n < 10; n++)
            {
                postlvl += data.lvls[n].ToString();
            }
            // The local progress above is updated even when offline or when another download is
            // running; only the upload is skipped.
            if (Game1.HasInternet && !downloading)
            {

                string replaced = time.ToString().Replace(',', '.');
                if (File.Exists(Path.GetTempPath() + "\\gz_data_submit"))
                {
                    // Removes an earlier response file left in the temp folder before the new
                    // download writes it.
                    File.Delete(Path.GetTempPath() + "\\gz_data_submit");
                }
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_GotFile);
                client.DownloadFileAsync(new Uri("http://scores.example/submit_data.php?zone=" + zone.ToLower() + "&level=" + level.ToString() + "&money=" + money.ToString() + "&time=" + replaced + "&score=" + score + "&name=" + Game1.cfg[0] + "&verify=" + GenerateVerify() + "&lvls=" + postlvl), Path.GetTempPath() + "\\gz_data_submit");
                lastFileDownloaded = "gz_data_submit";
                downloading = true;
                Game1.cursor.Waiting = true;
            }
        }

        private static void client_GotFile(object sender, AsyncCompletedEventArgs e)
        {
            // Releases the busy flag and wait cursor only for the data submit; the download's
            // error state is not inspected.
            switch(lastFileDownloaded)
            {
                case "gz_data_submit":
                {
                    downloading = false;
                    Game1.cursor.Waiting = false;
                    Debug.WriteLine("Submitted");
                    break;
                }
            }
        }

        private static void client_GotTop(object sender, AsyncCompletedEventArgs e)
        {
            Debug.WriteLine("Got Top5!");
            string tempPath = Path.GetTempPath();
            // The busy state is cleared before the error check, so a failed download still lets
            // the next GetTop5 or SubmitData start.
            downloading = false;
            Game1.cursor.Waiting = false;
            if (e.Error != null)
            {
                Program.log.Log("Internet error: " + e.Error.Message);
                // On error top5 keeps its previous content and the temp file is not touched.
                return;
            }
            XmlDocument document = new XmlDocument();
            document.Load(tempPath + "\\top5.xm");
            top5 = ParseTop(document);
            // The temp file is deleted only after parsing succeeds; a load failure throws before
            // this line.
            File.Delete(tempPath + "\\top5.xm");
        }
        
        public static Dictionary<String, Single> ParseTop(XmlDocument document)
        {
            Dictionary<String, Single> output = new Dictionary<string, float>();
            XmlNodeList scores = document.GetElementsByTagName("score");
            Debug.WriteLine("Parsing Top-5...");
            foreach (XmlNode score in scores)
            {
               try
                {
                    // The key is the first attribute's value and the text is parsed with the
                    // invariant culture after ',' becomes '.', e.g. a <score> text "12,5" becomes
                    // 12.5f.
                    output.Add(score.Attributes[0].Value, (Single)(Convert.ToDouble(score.InnerText.Replace(',', '.'), CultureInfo.InvariantCulture))); //parse the strange xml values
                    Debug.WriteLine(score.InnerText);
                }
                catch (Exception e)
                {
                    // A score element with no attribute, a non-numeric text or a key already added
                    // is skipped, and the first entry for that key is kept.
                    Debug.WriteLine(e.ToString());
                }
            }
            Debug.WriteLine("Done.");
            return output;
        }
	}
}
