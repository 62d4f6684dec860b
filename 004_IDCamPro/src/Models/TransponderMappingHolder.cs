/*
 * Holds the list of transponder code to bib pairs and keeps it in a semicolon-separated text file.
 * LoadFile replaces the list with the file's lines, and Save writes it back. ImportFile,
 * ImportEntries and AddMany merge pairs in through AddTransponderMapping, which adds unknown codes
 * and updates the bib of known ones. The merging and lookup methods hold syncLock. ImportFile and
 * ImportEntries finish by assigning a copy of the list, so that the Mapping setter raises a
 * property change.
 */
using IDCamPro.Measurement;
using CommunityToolkit.Mvvm.DependencyInjection;
using evdaro;
using evdaro.Extensions;
using evdaro.Wpf;
using evdaro.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Syncfusion.XlsIO;

namespace IDCamPro.Models
{
    public class TransponderMappingHolder : NotifyPropertyChanged
    {
        public string Filename { get; private set; }

        /// <summary>
        /// Only assigning a new list raises the change; adding to or clearing the current list does
        /// not.
        /// </summary>
        public List<TransponderMapping> Mapping
        {
            get => _mapping;
            set
            {
                _mapping = value;
                OnPropertyChanged(nameof(Mapping));
            }
        }

        private List<TransponderMapping> _mapping = new();
        /// <summary>
        /// This guards the list for the internal methods below; the Mapping property itself takes
        /// no lock.
        /// </summary>
        internal Lock syncLock = new();

        /// <summary>
        /// An empty filename leaves the list empty and Filename unset.
        /// </summary>
        public TransponderMappingHolder(string filename)
        {
            if (!filename.IsNullOrEmpty())
                LoadFile(filename);
        }

        /// <summary>
        /// Starts an empty list for the given file; nothing is written until Save.
        /// </summary>
        public void CreateFile(string filename)
        {
            Filename = filename;
            Mapping = new List<TransponderMapping>();
        }

        public void LoadFile(string filename)
        {
            if (filename.IsNullOrEmpty())
                return;

            Filename = filename;

            List<TransponderMapping> mapping = new();

            // A missing file still sets Filename and ends with an empty list, so a later Save
            // creates the file.
            if (File.Exists(filename))
            {
                try
                {
                    var lines = File.ReadAllLines(filename);
                    foreach (var line in lines)
                    {
                        var split = line.Split(';');
                        // Lines with fewer than two fields are skipped, and fields past the second
                        // are ignored. Duplicate codes are kept as they come, unlike in
                        // AddTransponderMapping.
                        if (split.Length >= 2)
                        {
                            TransponderMapping t = new()
                            {
                                Code = split[0],
                                Bib = split[1]
                            };
                            mapping.Add(t);
                        }
                    }
                }
                catch (Exception ex)
                {
                    (System.Windows.Application.Current as App)!.Log.Log(ex, "TransponderMapping file could not be read: " + ex.Message);
                }
            }

            // A failed read is logged and still reaches this line, replacing the list with what
            // was parsed, which is empty when ReadAllLines itself fails.
            Mapping = mapping;
        }
        /// <summary>
        /// Overwrites the whole file with one code;bib line per entry; write errors are logged, not
        /// thrown.
        /// </summary>
        public void Save()
        {
            if (Filename.IsNullOrEmpty())
                return;

            try
            {
                using StreamWriter sw = new StreamWriter(Filename);
                foreach (var transponder in Mapping)
                {
                    sw.WriteLine(transponder.Code + ";" + transponder.Bib);
                }
            }
            catch (Exception ex)
            {
                (System.Windows.Application.Current as App)!.Log.Log(ex, "TransponderMapping file could not be saved: " + ex.Message);
            }
        }
        internal void ImportFile(string path)
        {
            using (_ = syncLock.EnterScope())
            {
                // Text files try a semicolon, then a tab, then a comma, keeping the first
                // separator that yields two fields. Every column after the second is another code
                // for the second column's bib: "A;12;B" maps both A and B to 12.
                if (path.EndsWith(".csv", StringComparison.CurrentCultureIgnoreCase)
                    || path.EndsWith(".txt", StringComparison.CurrentCultureIgnoreCase))
                {
                    foreach (var line in System.IO.File.ReadAllLines(path))
                    {
                        string[] fields = line.Split(';');
                        if (fields.Length < 2)
                            fields = line.Split('\t');
                        if (fields.Length < 2)
                            fields = line.Split(',');
                        if (fields.Length >= 2)
                        {
                            AddTransponderMapping(fields[0]?.Trim() ?? "", fields[1]?.Trim() ?? "");

                            for (int i = 2; i < fields.Length; i++)
                                AddTransponderMapping(fields[i]?.Trim() ?? "", fields[1]?.Trim() ?? "");
                        }
                    }
                }
                else if (path.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase)
                         || path.EndsWith(".xlsX", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Reads the first worksheet, taking the code from column 1 and the bib from
                    // column 2. It starts at row 1, so a header row is imported as a mapping too.
                    using var engine = new ExcelEngine();
                    var workbook = engine.Excel.Workbooks.Open(path);
                    var worksheet = workbook.Worksheets[0];
                    for (var row = 1; row <= worksheet.Range.Rows.Length; row++)
                    {
                        AddTransponderMapping(worksheet[row, 1].GetString()?.Trim() ?? "", worksheet[row, 2].GetString()?.Trim() ?? "");   
                    }
                }
                // Reassigning a copy raises the property change after the in-place adds. Files of
                // other types reach this line with no changes.
                Mapping = Mapping.ToList();
            }
        }
        internal string? FindBib(string transponderCode)
        {
            using (_ = syncLock.EnterScope())
            {
                // Takes the first entry whose code matches exactly, case-sensitively, and gives
                // null when no code matches.
                return Mapping.FirstOrDefault(m => m.Code == transponderCode)?.Bib;
            }
        }

        internal bool HasMappings
        {
            get
            {
                using (_ = syncLock.EnterScope())
                {
                    return Mapping.Any();
                }
            }
        }

        internal void ClearMappings()
        {
            using (_ = syncLock.EnterScope())
            {
                Mapping.Clear();
            }
        }

        /// <summary>
        /// Merges code and bib pairs and returns how many codes were new and how many had their bib
        /// changed. A negative bib number becomes an empty bib: ("A", -1) maps A to an empty
        /// string.
        /// </summary>
        internal (int, int) ImportEntries(List<KeyValuePair<string, int>> transponders)
        {
            int countNewTransponderMappings = 0;
            int countChangedTransponderMappings = 0;
            using (_ = syncLock.EnterScope())
            {
                foreach (var transponder in transponders)
                {
                    var result = AddTransponderMapping(transponder.Key, transponder.Value >= 0 ? transponder.Value.ToString() : string.Empty);
                    countNewTransponderMappings += result.newMapping ? 1 : 0;
                    countChangedTransponderMappings += result.mappingChanged ? 1 : 0;
                }
                Mapping = Mapping.ToList();
            }
            return (countNewTransponderMappings, countChangedTransponderMappings);
        }
        /// <summary>
        /// Callers hold syncLock. An existing code counts as changed only when its bib differs.
        /// With A-&gt;1 present, the input (A,2),(B,3),(B,3) makes A changed and B new, and leaves
        /// the second B unchanged, which gives (1, 1).
        /// </summary>
        private (bool newMapping, bool mappingChanged) AddTransponderMapping(string code, string bib)
        {
            var newMapping = false;
            var mappingChanged = false;

            var existing = Mapping.FirstOrDefault(m => m.Code == code);
            if (existing == null)
            {
                newMapping = true;
                TransponderMapping t = new()
                {
                    Code = code,
                    Bib = bib
                };
                Mapping.Add(t);
            }
            else
            {
                if (existing.Bib != bib)
                {
                    mappingChanged = true;
                    existing.Bib = bib;
                }
            }

            return (newMapping, mappingChanged);
        }

        /// <summary>
        /// Adds RaceResult's code and bib pairs as ImportEntries does: rowsAffected counts the
        /// mappings added or changed, rowsNotFound the codes that had no mapping here yet.
        /// </summary>
        internal (int rowsAffected, int rowsNotFound) AddMany(List<KeyValuePair<string, int>> transponders)
        {
            // Added and changed are summed, so 1 added and 1 changed give (2, 1).
            var (added, changed) = ImportEntries(transponders);
            return (added + changed, added);
        }

        /// <summary>
        /// Writes the mapping as "code;bib" lines to a file the user picks.
        /// </summary>
        internal void ExportFile()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "CSV|*.csv|Text|*.txt" };
            // The dialog runs before the lock is taken, so the list stays unlocked while the user
            // picks a file.
            if (dialog.ShowDialog() != true)
                return;

            using (_ = syncLock.EnterScope())
            {
                File.WriteAllLines(dialog.FileName, Mapping.Select(m => m.Code + ";" + m.Bib));
            }
        }

        /// <summary>
        /// Bibs that more than one code maps to.
        /// </summary>
        internal List<IGrouping<string, TransponderMapping>> GetDuplicatedBibsKeys()
        {
            using (_ = syncLock.EnterScope())
            {
                // Groups by the exact bib string, so several codes imported with a negative number
                // all share the empty bib and form one group.
                return Mapping.GroupBy(m => m.Bib).Where(g => g.Count() > 1).ToList();
            }
        }

        internal List<IGrouping<string, TransponderMapping>> GetDuplicateGroups()
        {
            using (_ = syncLock.EnterScope())
            {
                // Codes can repeat after LoadFile, which adds every line unchecked;
                // AddTransponderMapping never adds a second entry for a code.
                return Mapping.GroupBy(m => m.Code).Where(g => g.Count() > 1).ToList();
            }
        }
    }
}
