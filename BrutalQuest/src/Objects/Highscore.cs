/*
 * Keeps a ranked list of at most eight high score entries for one game mode, stores it in a text
 * file and formats it as three matching text columns for display. The constructor fixes the mode
 * and creates only that mode's list, so every method branches on m_gameMode and uses only that
 * list. Load reads entries in file order and Save writes them back in list order. Add inserts an
 * entry by descending score and reports the row it landed on. GetList reads the list, with
 * WrapText and Dots formatting each name and score.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static XNaN.Manager;

namespace BrutalQuest.Objects
{
    public class Highscore
    {
        /// <summary>
        /// One campaign record; Level is kept as text, exactly as read from the file or passed to
        /// Add.
        /// </summary>
        private struct CampaignEntry
        {
            public string Name;
            public string Level;
            public int Score;
        }
        /// <summary>
        /// One survival record; Time is kept as preformatted text and is never parsed.
        /// </summary>
        private struct SurvivalEntry
        {
            public string Name;
            public string Time;
            public int Score;
        }

        /// <summary>
        /// Set once in the constructor; it decides which of the two lists exists, and the other
        /// list stays null.
        /// </summary>
        Screens.GameMode m_gameMode;
        LinkedList<CampaignEntry> m_campaignList;
        LinkedList<SurvivalEntry> m_survivalList;

        public Highscore(Screens.GameMode gameMode)
        {
            m_gameMode = gameMode;

            if (m_gameMode == Screens.GameMode.Campaign)
                m_campaignList = new LinkedList<CampaignEntry>();
            else
                m_survivalList = new LinkedList<SurvivalEntry>();
        }

        /// <summary>
        /// Builds three parallel column strings in which each entry takes two text lines. Levels or
        /// times use "X\n\n" and scores use "\nX\n", so the score sits on the second line. A name
        /// that fits on one line gets an extra "\r\n" so its column also advances two lines and the
        /// rows stay aligned. Names are wrapped to 17% of the viewport width at the given text
        /// scale.
        /// </summary>
        public void GetList(out string names, out string levelsOrTimes, out string scores, float scale)
        {
            names = "";
            levelsOrTimes = "";
            scores = "";

            string tmp;
            if (m_gameMode == Screens.GameMode.Campaign)
            {
                foreach (var entry in m_campaignList)
                {
                    tmp = WrapText(entry.Name, 0.17f, scale);
                    names += tmp + "\n";
                    levelsOrTimes += "Level: " + entry.Level + "\n\n";
                    scores += "\n" + Dots(entry.Score.ToString()) + "\n";

                    // WrapText marks each break with "\r\n", so this check tells whether the name
                    // already took a second line.
                    if (!tmp.Contains("\r\n"))
                        names += "\r\n";
                }
            }
            else
            {
                foreach (var entry in m_survivalList)
                {
                    tmp = WrapText(entry.Name, 0.17f, scale);
                    names += tmp + "\n";
                    levelsOrTimes += "Time: " + entry.Time + "\n\n";
                    scores += "\n" + Dots(entry.Score.ToString()) + "\n";

                    if (!tmp.Contains("\r\n"))
                        names += "\r\n";
                }
            }
        }

        /// <summary>
        /// Replaces the current list with the file's contents, in file order and without sorting.
        /// Add's ordering therefore assumes the file is already in descending score order, as Save
        /// writes it. Each line has the form name#level#score, or name#time#score in survival mode.
        /// Lines that are empty or have no '#' are skipped. A score that is not an integer makes
        /// int.Parse throw.
        /// </summary>
        public void Load(string path)
        {
            // Clearing first means that calling Load again replaces the entries instead of adding
            // to them.
            if (m_gameMode == Screens.GameMode.Campaign)
                m_campaignList.Clear();
            else
                m_survivalList.Clear();


            StreamReader reader = File.OpenText(path);
            while (!reader.EndOfStream)
            {
                var text = reader.ReadLine();
                if (text != "" && text.Contains('#'))
                {
                    // The line is split on every '#', and only the first three fields are used.
                    var splitted = text.Split('#');
                    //name#level#score
                    if (m_gameMode == Screens.GameMode.Campaign)
                    {
                        CampaignEntry entry;
                        entry.Name = splitted[0];
                        entry.Level = splitted[1];
                        entry.Score = int.Parse(splitted[2]);
                        m_campaignList.AddLast(entry);
                    }
                    else
                    {
                        SurvivalEntry entry;
                        entry.Name = splitted[0];
                        entry.Time = splitted[1];
                        entry.Score = int.Parse(splitted[2]);
                        m_survivalList.AddLast(entry);
                    }
                }
            }

            reader.Close();
        }

        /// <summary>
        /// Overwrites the file with one name#level#score line per entry, in list order, which is
        /// the format Load reads back.
        /// </summary>
        public void Save(string path)
        {
            StreamWriter writer = File.CreateText(path);
            // Sets the line ending to a single "\n" instead of the platform default.
            writer.NewLine = "\n";
            if (m_gameMode == Screens.GameMode.Campaign)
            {
                foreach (var entry in m_campaignList)
                {
                    writer.WriteLine(entry.Name + "#" + entry.Level + "#" + entry.Score.ToString());
                }
            }
            else
            {
                foreach (var entry in m_survivalList)
                {
                    writer.WriteLine(entry.Name + "#" + entry.Time + "#" + entry.Score.ToString());
                }
            }

            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Inserts the entry in front of the first entry with a strictly lower score, so ties rank
        /// below existing entries. The list is then trimmed to eight. row receives the zero-based
        /// rank, or -1 if the score did not make the list. Example: scores [900, 500, 500] plus 500
        /// places the new entry after both 500s at row 3. Once eight entries exist, a score no
        /// higher than the last one leaves row at -1.
        /// </summary>
        public void Add(string name, string levelOrTime, int score, out int row)
        {
            row = -1;
            if (m_gameMode == Screens.GameMode.Campaign)
            {
                CampaignEntry entry;
                entry.Name = name;
                entry.Level = levelOrTime;
                entry.Score = score;
                //head of other entry with higher score
                bool set = false;
                if (m_campaignList.Count == 0)
                {
                    m_campaignList.AddLast(entry);
                    row = 0;
                }
                else
                {
                    int i = 0;
                    foreach (var node in m_campaignList)
                    {
                        if (node.Score < score)
                        {
                            // Find returns the first node holding an equal value. That is this
                            // node, because any earlier identical value would have matched the
                            // score test first.
                            m_campaignList.AddBefore(m_campaignList.Find(node), entry);
                            set = true;
                            row = i;
                            break;
                        }
                        i++;
                    }

                    //handle add last if current player has lowest
                    if (!set)
                    {
                        // Appending is allowed only while there is room, so a lowest score never
                        // pushes out an existing entry.
                        if (m_campaignList.Count < 8)
                        {
                            m_campaignList.AddLast(entry);
                            row = m_campaignList.Count - 1;
                        }
                    }

                    // Inserting at index i ≤ 7 into a full list makes nine entries. Removing the
                    // last entry drops the old eighth entry, never the new one.
                    while (m_campaignList.Count > 8)
                    {
                        m_campaignList.RemoveLast();
                    }
                }
            }
            else
            {
                SurvivalEntry entry;
                entry.Name = name;
                entry.Time = levelOrTime;
                entry.Score = score;
                //head of other entry with higher score
                bool set = false;
                if (m_survivalList.Count == 0)
                {
                    m_survivalList.AddLast(entry);
                    row = 0;
                }
                else
                {
                    int i = 0;
                    foreach (var node in m_survivalList)
                    {
                        if (node.Score < score)
                        {
                            m_survivalList.AddBefore(m_survivalList.Find(node), entry);
                            row = i;
                            set = true;
                            break;
                        }
                        i++;
                    }

                    //handle add last if current player has lowest
                    if (!set)
                    {
                        if (m_survivalList.Count < 8)
                        {
                            m_survivalList.AddLast(entry);
                            row = m_survivalList.Count-1;
                        }
                    }

                    while (m_survivalList.Count > 8)
                        m_survivalList.RemoveLast();
                }
            }
        }

        /// <summary>
        /// Greedy word wrap. width is a fraction of the active camera's viewport width, and widths
        /// are measured with the shared font times scale. Each word is appended with a trailing
        /// space, and that space counts toward the line width. A word that would reach the limit
        /// starts a new line with "\r\n". Example: if the limit is 100 and "Big " already used 60,
        /// a 45-wide word breaks because 60 + 45 is not below 100.
        /// </summary>
        private string WrapText(string text, float width, float scale)
        {
            string[] words = text.Split(' ');
            StringBuilder stringBuilder = new StringBuilder();
            float lineWidth = 0f;
            float spaceWidth = Graphic.Font.MeasureString(" ").X*scale;
            float totalWidth = width * Camera.ActiveCamera.Viewport.Width;

            foreach (string word in words)
            {
                var size = Graphic.Font.MeasureString(word)* scale;

                if (lineWidth + size.X < totalWidth)
                {
                    stringBuilder.Append(word + " ");
                    lineWidth += size.X + spaceWidth;
                }
                else
                {
                    stringBuilder.Append("\r\n" + word + " ");
                    lineWidth = size.X + spaceWidth;
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Inserts a '.' before every third digit counted from the right, so "1234567" becomes
        /// "1.234.567". The loop stops before index 0 so that no dot is placed at the front:
        /// "123456" becomes "123.456", not ".123.456".
        /// </summary>
        public string Dots(string text)
        {
            int count = 0;
            for (int i = text.Length-1; i > 0; i--)
            {
                count++;
                if (count == 3)
                {
                    text = text.Insert(i, ".");
                    count = 0;
                }
            }

            return text;
        }
    }
}
