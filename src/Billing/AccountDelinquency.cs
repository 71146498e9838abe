/*
 * Reads one delinquency by its key, then moves its milestone along its scheme's ordered milestones
 * or sets its hold flag. Each change is written to the AccountDelinquency row at once.
 * AccountDelinquencyKey must be set before any call, since every command binds @key when it is
 * built. LoadByKey must run before Increment or Decrement, because they search from the scheme and
 * milestone it reads. Without it they find nothing and return the NOMilestone error.
 */
namespace Welririx.Billing
{
    using Mono.Data.Sqlite;
    using Welririx.Core;
    using Welririx.Core.Business;
    using Welririx.Core.Logging;

    /// <summary>
    /// AccountDelinquency - one delinquency of an account: its milestone in its scheme and its hold
    /// </summary>
    public class AccountDelinquency : BusinessComponent, IAccountDelinquency
    {
        /// <summary>
        /// Codes carried in the failed Results: 1 when the key has no row, 2 when no milestone lies
        /// beyond the current one.
        /// </summary>
        public struct ResultCodes
        {
            public const long NOTFOUNDDelinquency = 1L;
            public const long NOMilestone = 2L;
        }

        private string m_sScheme;
        private string m_sMilestone;
        private bool m_bInHold;

        public int AccountDelinquencyKey { get; set; }

        public bool IsInHold { get { return m_bInHold; } }

        /// <summary>
        /// Load the scheme, milestone and hold of AccountDelinquencyKey
        /// </summary>
        public Result LoadByKey()
        {
            Result l_result = Result.Success;
            SqliteCommand l_command = NewCommand("SELECT Scheme, Milestone, Hold FROM AccountDelinquency WHERE AccountDelinquencyKey = @key");
            using (SqliteDataReader l_reader = l_command.ExecuteReader())
            {
                if (l_reader.Read())
                {
                    m_sScheme = l_reader.GetString(0);
                    m_sMilestone = l_reader.GetString(1);
                    // Hold is stored as "Y" or "N"; any other value reads as not in hold.
                    m_bInHold = l_reader.GetString(2) == "Y";
                }
                else
                    l_result += new Result(this, ResultCodes.NOTFOUNDDelinquency, ResultSeverity.Error,
                        "Account delinquency " + AccountDelinquencyKey + " NOT FOUND in LoadByKey().");
            }
            return l_result;
        }

        /// <summary>
        /// Move to the next milestone of the scheme
        /// </summary>
        public Result Increment()
        {
            return MoveMilestone(">", "ASC");
        }

        /// <summary>
        /// Move to the previous milestone of the scheme
        /// </summary>
        public Result Decrement()
        {
            return MoveMilestone("<", "DESC");
        }

        /// <summary>
        /// The field is set before the update runs, so it changes even if the write throws.
        /// </summary>
        public Result EnableHold()
        {
            m_bInHold = true;
            return Store("Hold", "Y");
        }

        public Result DisableHold()
        {
            m_bInHold = false;
            return Store("Hold", "N");
        }

        /// <summary>
        /// The nearest milestone of the scheme whose sequence lies in the given direction; fails past
        /// either end of the scheme.
        /// </summary>
        private Result MoveMilestone(string p_sDirection, string p_sOrder)
        {
            // Joins the scheme's milestones with themselves to find the candidates on the given
            // side of the current sequence. The order then picks the nearest one. With sequences
            // 10, 20 and 30 and the current at 20, ">"/ASC gives 30 and "<"/DESC gives 10.
            Result l_result = Result.Success;
            SqliteCommand l_command = NewCommand(
                "SELECT n.Milestone FROM DelinquencyMilestone c JOIN DelinquencyMilestone n ON n.Scheme = c.Scheme AND n.Sequence "
                + p_sDirection + " c.Sequence WHERE c.Scheme = @scheme AND c.Milestone = @milestone ORDER BY n.Sequence " + p_sOrder + " LIMIT 1");
            l_command.Parameters.AddWithValue("@scheme", m_sScheme);
            l_command.Parameters.AddWithValue("@milestone", m_sMilestone);
            // No row past either end gives null here, which is turned into the NOMilestone error.
            // The current milestone is then kept.
            string l_sMilestone = Converter.CastToString(l_command.ExecuteScalar());
            if (l_sMilestone != null)
            {
                // The row is written first and the field updated after, so a failed write leaves
                // the object as it was.
                l_result += Store("Milestone", l_sMilestone);
                m_sMilestone = l_sMilestone;
            }
            else
                l_result += new Result(this, ResultCodes.NOMilestone, ResultSeverity.Error,
                    "Account delinquency " + AccountDelinquencyKey + " has no milestone beyond " + m_sMilestone + " in scheme " + m_sScheme + ".");
            return l_result;
        }

        private Result Store(string p_sColumn, string p_sValue)
        {
            // Returns Success even when no row has the key and nothing is updated.
            SqliteCommand l_command = NewCommand("UPDATE AccountDelinquency SET " + p_sColumn + " = @value WHERE AccountDelinquencyKey = @key");
            l_command.Parameters.AddWithValue("@value", p_sValue);
            l_command.ExecuteNonQuery();
            return Result.Success;
        }

        private SqliteCommand NewCommand(string p_sSql)
        {
            SqliteCommand l_command = Connection.CreateCommand();
            l_command.CommandText = p_sSql;
            l_command.Parameters.AddWithValue("@key", AccountDelinquencyKey);
            return l_command;
        }
    }
}
