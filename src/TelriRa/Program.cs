/*
 * Holds helper types: a multi-part path join, a delete that skips missing files, a small
 * comma-separated table with option and column header lines, a two-language string selector and a
 * named-mutex single-instance check. The table loads header lines until its first data row, keeps
 * rows as lists of strings padded to the column count and grows on writes; column and option keys
 * are matched case-insensitively while their original spelling is kept for output. MutexManager
 * expects IsAlreadyRunning to run before Dispose, because that call creates the mutex Dispose
 * closes.
 */
using System.Linq;

namespace TelriRa
{
    class SelnofenPath
    {
        /// <summary>
        /// Folds Path.Combine from left to right, so ("a", "b", "c") gives a\b\c; no arguments
        /// gives null and one argument is returned as is.
        /// </summary>
        public static string Combine(params string[] ss)
        {
            string s = null;
            foreach(string s2 in ss)
            {
                if(s == null)
                {
                    s = s2;
                }
                else
                {
                    s = System.IO.Path.Combine(s, s2);
                }
            }
            return s;
        }
    }

    class SelnofenFile
    {
        public static void DeleteFiles(params string[] pathes)
        {
            foreach(string path in pathes)
            {
                // File.Exists is false for missing paths and for directories, so neither causes an
                // exception or gets deleted.
                if(System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
        }
    }

    /// <summary>
    /// Options and columns each keep a lowercased dictionary for lookup and a list that keeps the
    /// order and spelling for writing.
    /// </summary>
    public class SelnofenCSV
    {
        private System.Collections.Generic.List<System.Collections.Generic.List<string>> data = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
        private System.Collections.Generic.Dictionary<string, string> dicOption = new System.Collections.Generic.Dictionary<string, string>();
        private System.Collections.Generic.List<string> listOption = new System.Collections.Generic.List<string>();

        private System.Collections.Generic.Dictionary<string, int> dicColumn = new System.Collections.Generic.Dictionary<string, int>();
        private System.Collections.Generic.List<string> listColumn = new System.Collections.Generic.List<string>();

        public void Load(string path)
        {
            using(Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(path))
            {
                bool first_row = true;
                parser.Delimiters = new string[] { "," };
                while(!parser.EndOfData)
                {
                    string[] columns = parser.ReadFields();
                    // Header lines are read only while no data row has been seen; after that, any
                    // line starting with "#" is skipped entirely.
                    if(first_row)
                    {
                        if(columns[0].ToLower().Equals("#format"))
                        {
                            ParseFormat(columns);
                        }
                        if(columns[0].ToLower().Equals("#option"))
                        {
                            ParseOptions(columns);
                            
                        }
                        if(columns[0].ToLower().Equals("#column"))
                        {
                            ParseColumns(columns);
                        }
                    }
                    // Header lines themselves never become data rows, even before the first data
                    // row.
                    if(!columns[0].StartsWith("#"))
                    {
                        if(first_row)
                        {
                            first_row = false;
                        }
                        data.Add(new System.Collections.Generic.List<string>());
                        // Each row is padded with "" up to the column count, and extra fields are
                        // kept: with three columns, "a,b" becomes a, b, "" and "a,b,c,d" keeps
                        // four values.
                        for(int i = 0; i < listColumn.Count || i < columns.Count(); i++)
                        {
                            if(i < columns.Count())
                            {
                                data.Last().Add(columns[i]);
                                
                            }
                            else
                            {
                                data.Last().Add("");
                                
                            }
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same layout that ShowEverything prints, with fields written unchanged between
        /// commas.
        /// </summary>
        public void Save(string path)
        {
            using(System.IO.StreamWriter sw = new System.IO.StreamWriter(path))
            {
                sw.WriteLine("#format,kcsv");
                foreach(string option in listOption)
                {
                    // Only options read by Load are listed in listOption, so a key that exists
                    // only through SetOption is not written.
                    sw.WriteLine("#option,"+option + ":\"" + dicOption[option.ToLower()] + "\"");
                }
                sw.Write("#column");
                foreach(string column in listColumn)
                {
                    sw.Write(",");
                    sw.Write(column);
                }
                sw.WriteLine();
                foreach(System.Collections.Generic.List<string> line in data)
                {
                    bool first_column = true;
                    foreach(string column in line)
                    {
                        if(first_column)
                        {
                            first_column = false;
                        }
                        else
                        {
                            sw.Write(",");
                        }
                        sw.Write(column);
                    }
                    sw.WriteLine();
                }
            }
        }

        public void ParseFormat(string[] columns)
        {
        }

        public void ParseOptions(string[] columns)
        {
            bool first_column = true;
            foreach(string column in columns)
            {
                if(first_column)
                {
                    first_column = false;
                }
                else
                {
                    // The split is at the first colon, so a value may contain colons; for Name:"x"
                    // the key is Name and the value is x once the quotes are trimmed.
                    int delimiter = column.IndexOf(':');
                    
                    string key;
                    string value;
                    
                    if(delimiter >= 0)
                    {
                        key = column.Substring(0, delimiter);
                        value = column.Substring(delimiter + 1).Trim(new char[] { '"' });
                    }
                    else
                    {
                        key = column;
                        value = "";
                    }
                    
                    // Dictionary.Add throws ArgumentException on a repeated key, and keys
                    // differing only by case count as repeats.
                    dicOption.Add(key.ToLower(), value);
                    listOption.Add(key);
                }
            }
        }

        public void ParseColumns(string[] columns)
        {
            bool first_column = true;
            foreach(string column in columns)
            {
                if(first_column)
                {
                    first_column = false;
                }
                else
                {
                    AddColumn(column);
                }
            }
        }
        
        public void AddColumn(string column)
        {
            // A new column's index is the current column count, so the first is 0; a repeated
            // name, case-insensitive, throws ArgumentException.
            dicColumn.Add(column.ToLower(), dicColumn.Count);
            listColumn.Add(column);
        }

        /// <summary>
        /// Prints the table to the console in the same layout that Save writes to a file.
        /// </summary>
        public void ShowEverything()
        {
            System.Console.WriteLine("#format,kcsv");
            foreach(string option in listOption)
            {
                System.Console.WriteLine("#option," + option + ":\"" + dicOption[option.ToLower()] + "\"");
            }
            System.Console.Write("#column");
            foreach(string column in listColumn)
            {
                System.Console.Write(",");
                System.Console.Write(column);
            }
            System.Console.WriteLine();
            foreach(System.Collections.Generic.List<string> line in data)
            {
                bool first_column = true;
                foreach(string column in line)
                {
                    if(first_column)
                    {
                        first_column = false;
                    }
                    else
                    {
                        System.Console.Write(",");
                    }
                    System.Console.Write(column);
                }
                System.Console.WriteLine();
            }
        }

        /// <summary>
        /// Returns "" for a row past the end, an unknown column name or a column past the end of
        /// that row (SetData grows only the row it sets); a negative row is not guarded against.
        /// </summary>
        public string GetData(int row, string column)
        {
            if(row < data.Count && dicColumn.ContainsKey(column.ToLower()) && dicColumn[column.ToLower()] < data[row].Count)
            {
                return GetData(row, dicColumn[column.ToLower()]);
            }
            return "";
        }

        /// <summary>
        /// Unlike the name-based overload this does no range check, so an index outside the row
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetData(int row, int column)
        {
            return data[row][column];
        }

        public void SetData(int row, string column, string v)
        {
            if(!dicColumn.ContainsKey(column.ToLower()))
            {
                AddColumn(column);
            }

            SetData(row, dicColumn[column.ToLower()], v);
        }

        /// <summary>
        /// On an empty table, SetData(2, 1, "v") adds three empty rows, then pads row 2 to "", "v";
        /// other rows stay as they were.
        /// </summary>
        public void SetData(int row, int column, string v)
        {
            while(row >= data.Count)
            {
                data.Add(new System.Collections.Generic.List<string>());
            }
            
            while(column >= data[row].Count)
            {
                data[row].Add("");
            }
            data[row][column] = v;
        }


        public int GetRowCount()
        {
            return data.Count;
        }

        /// <summary>
        /// An option that is missing returns "", the same as one whose value is empty.
        /// </summary>
        public string GetOption(string key)
        {
            if(!dicOption.ContainsKey(key.ToLower()))
            {
                return "";
            }
            return dicOption[key.ToLower()];
        }

        public string GetOption(int index)
        {
            return listOption[index];
        }

        /// <summary>
        /// Overwrites or adds a value by its lowercased key.
        /// </summary>
        public void SetOption(string key, string value)
        {
            dicOption[key.ToLower()] = value;
        }
    }

    public class LocalizedString
    {
        public enum LANG_ID
        {
            ENGLISH,
            JAPANESE,
        }
        /// <summary>
        /// Shared by every instance; until SetLang is called it is ENGLISH, the enum's default
        /// value.
        /// </summary>
        private static LANG_ID sm_lang;
        private string[] str = new string[2];

        public LocalizedString(string s0, string s1)
        {
            str[0] = s0;
            str[1] = s1;
        }

        public static void SetLang()
        {
            // LCID 1041 selects Japanese; every other culture gets English.
            if(System.Globalization.CultureInfo.CurrentCulture.LCID == 1041)
            {
                SetLang(LANG_ID.JAPANESE);
            }
            else
            {
                SetLang(LANG_ID.ENGLISH);
            }
        }

        public static void SetLang(LANG_ID lang)
        {
            sm_lang = lang;
        }

        public static LANG_ID GetLang()
        {
            return sm_lang;
        }

        public static string LANG(string s0, string s1)
        {
            // Any language other than English returns the second string.
            if(sm_lang != LANG_ID.ENGLISH)
            {
                return s1;
            }
            return s0;
        }
        
        public static implicit operator string(LocalizedString ls)
        {
            return ls.ToString();
        }

        public override string ToString()
        {
            // The enum value is used as the index, ENGLISH giving str[0] and JAPANESE str[1].
            return str[(int)sm_lang];
        }
    }

    class MutexManager : System.IDisposable
    {
        private bool disposedValue = false;
        private System.Threading.Mutex mutex;
        private readonly string nameMutex;
        private bool hasHandle;

        public MutexManager(string _nameMutex)
        {
            nameMutex = _nameMutex;
        }
        /// <summary>
        /// Returns true when another holder owns the named mutex, and false when this call took
        /// ownership.
        /// </summary>
        public bool IsAlreadyRunning()
        {
            mutex = new System.Threading.Mutex(false, nameMutex);
            hasHandle = false;
            try
            {
                // A zero timeout tests ownership without blocking.
                hasHandle = mutex.WaitOne(0, false);
            }
            catch(System.Threading.AbandonedMutexException)
            {
                // A mutex abandoned by a process that ended while holding it is still acquired by
                // this wait, so it counts as owned.
                hasHandle = true;
            }

            if(!hasHandle)
            {
                return true;
            }
            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if(!disposedValue)
            {
                // ReleaseMutex throws unless this thread owns the mutex, so it is only called when
                // ownership was acquired, and never from the finalizer's thread.
                if(disposing && hasHandle)
                {
                    mutex.ReleaseMutex();
                }
                mutex.Close();

                disposedValue = true;
            }
        }
        ~MutexManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
