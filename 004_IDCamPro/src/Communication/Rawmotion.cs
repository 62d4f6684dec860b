/*
 * Rawmotion looks up participants, dives and contest data in the first enabled database from the
 * configured Rawmotion list. Each lookup opens its own RawmotionDatabase, passing this instance
 * and the chosen entry, and disposes it before returning. When no database is enabled, every
 * lookup returns null. LoadSettings must be called before any lookup.
 */
using IDCamPro.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IDCamPro.Communication
{
    public class Rawmotion
    {
        #region Private members
        private App app;

        private RawmotionSettings _settings;
        #endregion Private members

        #region Public properties
        public RawmotionSettings Settings { get { return _settings; } private set { _settings = value; } }
        #endregion Public properties

        #region Constructors
        public Rawmotion()
        {
            app = Application.Current as App;
        }
        #endregion Constructors

        #region Internal methods
        internal void LoadSettings()
        {
            // Must run before any lookup; until then Settings is null and the lookups throw.
            Settings = app.Helper.Config.Value.RawmotionDatabases;
        }

        internal Participant? FindParticipant(int run)
        {
            // Only the first enabled database is used; any other enabled ones are ignored.
            var db = Settings.Databases.FirstOrDefault(d => d.Enabled);

            if (db == null)
            {
                return null;
            }

            // The database wrapper is disposed as soon as the result is returned, so nothing stays
            // open between calls.
            using (var rdb = new RawmotionDatabase(this, db))
            {
                return rdb.LoadParticipant(run);
            }
        }

        internal List<Dive>? GetDives(int? participantId = null)
        {
            var db = Settings.Databases.FirstOrDefault(d => d.Enabled);

            if (db == null)
            {
                return null;
            }

            using (var rdb = new RawmotionDatabase(this, db))
            {
                return rdb.LoadDives(participantId);
            }
        }

        internal Contest? GetContest()
        {
            var db = Settings.Databases.FirstOrDefault(d => d.Enabled);

            if (db == null)
            {
                return null;
            }

            using (var rdb = new RawmotionDatabase(this, db))
            {
                return rdb.LoadContest();
            }
        }

        internal Dive? FindDive(string bib)
        {
            var db = Settings.Databases.FirstOrDefault(d => d.Enabled);

            if (db == null)
            {
                return null;
            }

            using (var rdb = new RawmotionDatabase(this, db))
            {
                return rdb.LoadDive(bib);
            }
        }
        #endregion Internal methods
    }
}
