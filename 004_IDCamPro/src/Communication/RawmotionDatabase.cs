/*
 * Reads contest, participant and dive data for one contest part from a MySQL database through a
 * single connection that the constructor opens. Each load method reuses one shared command. It
 * clears the parameters, binds its keys, sets CommandText, reads with a data reader, closes the
 * reader and clears the parameters again, so calls have to run one after another on an instance
 * that is not yet disposed. LoadDives calls LoadParticipants first and joins the two results in
 * memory. The records hold the rows, and the settings classes hold connection details with their
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlConnection = MySqlConnector.MySqlConnection;
using SqlCommand = MySqlConnector.MySqlCommand;
using SqlDataReader = MySqlConnector.MySqlDataReader;

namespace IDCamPro.Communication
{
    /// <summary>
    /// Holds one open connection and the command bound to it for as long as the instance lives;
    /// Dispose releases the connection.
    /// </summary>
    public class RawmotionDatabase : IDisposable
    {
        private Rawmotion rawmotion;

        private SqlConnection connection;
        private SqlCommand command;
        /// <summary>
        /// Every load method goes through this property, so a command assigned here is the one each
        /// later query runs on.
        /// </summary>
        public SqlCommand Command
        {
            get { return command; }
            set { command = value; }
        }
        private RawmotionDatabaseSettings settings;
        /// <summary>
        /// The connection string is built from these settings only in the constructor, but each
        /// query reads ContestPartId anew, so changing it later points later loads at another
        /// contest part.
        /// </summary>
        public RawmotionDatabaseSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public RawmotionDatabase(Rawmotion rawmotion, RawmotionDatabaseSettings settings)
        {
            this.rawmotion = rawmotion;
            this.Settings = settings;
            string connectionString = "";
            // When User is non-empty, the string adds credentials, zero-datetime conversion, no
            // pooling and a command timeout of Timeout seconds. When User is empty, only host and
            // schema are passed.
            if (settings.User != "")
            {
                connectionString = $"Server={settings.Host};Database={settings.Schema};User={settings.User};Password={settings.Password};Convert Zero Datetime=True;pooling=false;default command timeout={settings.Timeout}";
            }
            else
            {
                connectionString = $"Server={settings.Host};Database={settings.Schema}";
            }
            connection = new SqlConnection(connectionString);
            command = new SqlCommand("", connection);
            // The connection is opened at once, so a connection failure throws from the
            // constructor and no instance is returned.
            connection.Open();
        }

        public void Dispose()
        {
            // Close and Dispose run only when the connection is not already in the Closed state.
            if (connection.State != System.Data.ConnectionState.Closed)
            {
                connection.Close();
                connection.Dispose();
            }
        }

        /// <summary>
        /// Returns the participant from the first row whose performance has the given run in the
        /// configured contest part, or null when no row matches. No ORDER BY is given, so among
        /// several matches the row the server returns first wins.
        /// </summary>
        internal Participant LoadParticipant(int run)
        {
            Participant participant = null;

            Command.Parameters.Clear();
            Command.Parameters.AddWithValue("@run", run);
            Command.Parameters.AddWithValue("@contestpartid", Settings.ContestPartId);

            Command.CommandText = "SELECT participant.id,startlist.bib,riderrefidDAN,participant.LNAME LASTNAME,participant.FNAME FIRSTNAME,participant_nation.`CODE` NATION FROM contestparticipant_performance " +
                "join contestparticipant on contestparticipant_performance.contestparticipantid = contestparticipant.id " +
                "join participant on contestparticipant.participantid = participant.id " +
                "join participant_nation on participant.nation_id = participant_nation.id " +
                "join startlist on contestparticipant.id = startlist.contestparticipantid " +
                "where contestparticipant_performance.run=@run and contestparticipant.contestpartid=@contestpartid";

            // Each column is unboxed with a direct cast, so a NULL in any of them throws an
            // InvalidCastException.
            SqlDataReader reader = Command.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                participant = new Participant
                {
                    ParticipantId = (int)reader["id"],
                    Bib = (int)reader["bib"],
                    RiderIdDan = (int)reader["RIDERREFIDDAN"],
                    Lastname = (string)reader["LASTNAME"],
                    Firstname = (string)reader["FIRSTNAME"],
                    Nation = (string)reader["NATION"],
                };
            }
            reader.Close();

            Command.Parameters.Clear();
            return participant;
        }

        /// <summary>
        /// Builds one Dive for each performance row of the contest part that has driver=999. A null
        /// run keeps every run; otherwise only rows whose run equals it are kept, for example run=2
        /// keeps only rows whose run column is 2.
        /// </summary>
        internal List<Dive> LoadDives(int? run)
        {
            // This query has to finish before the next one starts, since both use the same command
            // and connection.
            var participants = LoadParticipants();
            var dives = new List<Dive>();

            Command.Parameters.Clear();
            Command.Parameters.AddWithValue("@contestpartid", Settings.ContestPartId);

            // A dive row carries its performance id; the performance's participant is read first.
            var performers = new Dictionary<int, int?>();
            // This maps each performance id to its participant id; if an id appeared twice, the
            // later row would overwrite the earlier one.
            Command.CommandText = "select p.id,c.participantid from contestparticipant_performance p join contestparticipant c on p.contestparticipantid = c.id where p.contestpartid = @contestpartid";
            SqlDataReader performances = Command.ExecuteReader();
            while (performances.Read())
            {
                performers[(int)performances["id"]] = (int)performances["participantid"];
            }
            performances.Close();

            // The run filter is applied in C# below, not in this SQL, so rows for every run are
            // read.
            Command.CommandText = @"select p.id,p.run,p.startposition,d.diveCode,d.degree,d.name,d.positioncode,d.direction from contestparticipant_performance p left join divecode d on p.divecode=d.divecode where driver=999 and contestpartid = @contestpartid;";

            SqlDataReader reader = Command.ExecuteReader();
            // A performance id missing from performers yields null, which equals no ParticipantId,
            // so Participant stays null. If several participants share an id, the first in the
            // list is used.
            while (reader.Read())
            {
                int r = (int)reader["run"];
                if (run != null && run != r)
                {
                    continue;
                }
                // The left join can yield a performance without a matching dive code; its dive
                // columns are then left null.
                Dive dive = new Dive
                {
                    Participant = participants.FirstOrDefault(p => p.ParticipantId == performers.GetValueOrDefault((int)reader["id"])),
                    Run = r,
                    Startposition = (int)reader["startposition"],
                    DiveCode = reader["diveCode"] as string,
                    DiveDegree = reader["degree"] is DBNull ? null : (double?)reader["degree"],
                    DiveName = reader["name"] as string,
                    DivePosition = reader["positioncode"] as string,
                    DiveDirection = reader["direction"] as string,
                };
                dives.Add(dive);
            }
            reader.Close();
            Command.Parameters.Clear();
            return dives;
        }

        /// <summary>
        /// Returns every participant of the contest part together with nation code and bib. The
        /// inner joins drop participants without a nation or startlist row, and a participant with
        /// several startlist rows appears once per row.
        /// </summary>
        internal List<Participant> LoadParticipants()
        {
            var participants = new List<Participant>();

            Command.Parameters.Clear();
            Command.Parameters.AddWithValue("@contestpartid", Settings.ContestPartId);

            Command.CommandText = "SELECT participant.id,startlist.bib,riderrefidDAN,participant.LNAME LASTNAME,participant.FNAME FIRSTNAME,participant_nation.`CODE` NATION FROM contestparticipant " +
                "join participant on contestparticipant.participantid = participant.id " +
                "join participant_nation on participant.nation_id = participant_nation.id " +
                "join startlist on contestparticipant.id = startlist.contestparticipantid " +
                "where contestpartid=@contestpartid";

            SqlDataReader reader = Command.ExecuteReader();
            while (reader.Read())
            {
                var participant = new Participant
                {
                    ParticipantId = (int)reader["id"],
                    Bib = (int)reader["bib"],
                    RiderIdDan = (int)reader["RIDERREFIDDAN"],
                    Lastname = (string)reader["LASTNAME"],
                    Firstname = (string)reader["FIRSTNAME"],
                    Nation = (string)reader["NATION"],
                };
                participants.Add(participant);
            }
            reader.Close();

            Command.Parameters.Clear();
            return participants;
        }

        /// <summary>
        /// Fills a Contest from two queries, first the contest part and then its parent contest. It
        /// throws a plain Exception when either row is missing.
        /// </summary>
        internal Contest LoadContest()
        {
            var contest = new Contest();
            Command.Parameters.Clear();
            Command.Parameters.AddWithValue("@contestpartid", Settings.ContestPartId);
            Command.CommandText = "SELECT contestpart.name,contestpart.cntid,contestpart.height FROM contestpart where id=@contestpartid";
            SqlDataReader reader = Command.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                contest.ContestId = (int)reader["cntid"];
                contest.ContestPartName = (string)reader["name"];
                contest.Height = (int)reader["height"];
            }
            else
            {
                throw new Exception();
            }
            reader.Close();

            Command.Parameters.Clear();
            // The contest id read by the first query is the key of this second one, so the order
            // of the two queries is fixed.
            Command.Parameters.AddWithValue("@contestid", contest.ContestId);
            Command.CommandText = "SELECT contest.name FROM contest where id=@contestid";
            reader = Command.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                contest.ContestName = (string)reader["name"];
            }
            else
            {
                throw new Exception();
            }
            reader.Close();

            Command.Parameters.Clear();
            return contest;
        }

        /// <summary>
        /// Looks up a single dive code. An unknown code returns a new empty Dive with null strings
        /// and a null degree, rather than null.
        /// </summary>
        internal Dive LoadDive(string diveCode)
        {
            Command.Parameters.Clear();
            Command.Parameters.AddWithValue("@diveCode", diveCode);
            Command.CommandText = @"select d.diveCode,d.degree,d.name,d.positioncode,d.direction from divecode d where divecode=@diveCode;";

            SqlDataReader reader = Command.ExecuteReader();
            Dive dive;
            // Only degree tolerates NULL; a NULL name, position or direction makes its string cast
            // throw.
            if (reader.HasRows)
            {
                reader.Read();
                dive = new Dive
                {
                    DiveCode = (string)reader["diveCode"],
                    DiveDegree = reader["degree"] is DBNull ? null : (double?)reader["degree"],
                    DiveName = (string)reader["name"],
                    DivePosition = (string)reader["positioncode"],
                    DiveDirection = (string)reader["direction"],
                };
            }
            else
            {
                // The reader is closed and the parameters cleared before the early return, so the
                // shared command is ready for the next query.
                reader.Close();
                Command.Parameters.Clear();
                return new Dive();
            }
            reader.Close();

            Command.Parameters.Clear();

            return dive;
        }
    }

    /// <summary>
    /// As a record, Participant compares by value, so two instances with equal fields are equal.
    /// </summary>
    public record Participant
    {
        public int ParticipantId { get; set; }
        public int RiderIdDan { get; set; }
        public int Bib { get; set; }
        public string Lastname { get; set; }
        public string Firstname { get; set; }
        public string Nation { get; set; }
    }

    /// <summary>
    /// Value equality for Dive also compares its Participant by value, along with the dive fields.
    /// </summary>
    public record Dive
    {
        public Participant Participant { get; set; }
        public int Run { get; set; }
        public int Startposition { get; set; }
        public string DiveCode { get; set; }
        public string DiveName { get; set; }
        public string DivePosition { get; set; }
        public string DiveDirection { get; set; }
        public double? DiveDegree { get; set; }
    }
    public record Contest
    {
        public string ContestPartName { get; set; }
        public int ContestId { get; set; }
        public string ContestName { get; set; }
        public int Height { get; set; }
    }
    [Serializable]
    public class RawmotionSettings
    {
        /// <summary>
        /// Starts as an empty list, so a new settings object holds no database entries.
        /// </summary>
        public List<RawmotionDatabaseSettings> Databases { get; set; } = new List<RawmotionDatabaseSettings>();
        /// <summary>
        /// Defaults to run 1.
        /// </summary>
        public int RunNr { get; set; } = 1;
    }
    [Serializable]
    public class RawmotionDatabaseSettings
    {
        /// <summary>
        /// These properties are backed by the private fields below, which supply the defaults for a
        /// newly created settings object.
        /// </summary>
        public string Host { get { return host; } set { host = value; } }
        public string User { get { return user; } set { user = value; } }
        public string Password { get { return password; } set { password = value; } }
        public int Timeout { get { return timeout; } set { timeout = value; } }
        public string Description { get { return description; } set { description = value; } }
        public bool Enabled { get; set; }
        public int ContestPartId { get; set; }
        public bool StoreInJudgingTable { get; set; }
        /// <summary>
        /// Defaults to an empty string, so the connection string then names no database.
        /// </summary>
        public string Schema { get ; set; } = "";

        private string host = "localhost";
        private string user = "root";
        private string password = "root";
        private int timeout = 5;
        private string description = "";
        public RawmotionDatabaseSettings()
        {

        }

        /// <summary>
        /// Prefixes the description and " - " only when the description is non-empty. For example,
        /// description "Pool", host "h", user "u", password "p" and timeout 5 give "Pool - h, User
        /// u, Pwd p, Timeout 5s".
        /// </summary>
        public override string ToString()
        {
            return (description != "" ? description + " - " : "") +
                host + ", " +
                "User " + user + ", " +
                "Pwd " + password + ", " +
                "Timeout " + timeout.ToString() + "s";
        }
    }
}
