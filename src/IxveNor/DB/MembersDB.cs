/*
 * Reads and writes assessor membership data in MySQL: dashboard counts, person search, lodgement
 * cancellation, passwords and salts, whole-assessor load and save, notes and suspensions. Each
 * method opens its own connection, except InsertStrands, which runs on the caller's connection and
 * transaction. The two assessor loaders read one assessor row, then fill strands, status,
 * qualifications, documents, notes, suspensions and insurance through separate helpers.
 * EditAssessor and AddAssessor write that object back in one transaction. Three methods hold the
 * same four-entry strand type mapping, and they must change together.
 */
using IxveNor.Classes;
using IxveNor.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace IxveNor.DB
{
    /// <summary>
    /// Holds no state but the connection string, so one instance can serve any number of calls.
    /// Each method builds and disposes its own MySqlConnection. Most catch their own exceptions,
    /// write the message to the console and return a default instead of throwing.
    /// InsertCancelRecord, CheckAssessorUserName, GetNotes, AddNote, GetSuspensions,
    /// GetAllAssessorsForDropdown and the opening steps of AddSuspension have no try block, so
    /// their database errors reach the caller.
    /// </summary>
    public class MembersDB
    {
        /// <summary>
        /// Kept only so the constructor can read the connection string; no other method uses it.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Shared by every query in the class. It is set once in the constructor and never
        /// reassigned, so all methods reach the same database.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// The connection string is read once under the name "ZalrevioLive". If it is missing, the
        /// value is null and every query fails when its connection opens.
        /// </summary>
        public MembersDB(IConfiguration configuration)
        {
            _configuration = configuration;
            _connectionString = _configuration.GetConnectionString("ZalrevioLive");
        }

        /// <summary>
        /// Counts assessor rows whose Active column equals 1. Any failure returns 0, the same value
        /// as an empty result, so a caller cannot tell an empty table from a failed query.
        /// </summary>
        public int GetActiveMembersCount()
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string query = "SELECT COUNT(*) FROM assessor WHERE Active = 1";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    conn.Open();
                    // ExecuteScalar returns the single COUNT(*) value, which MySQL hands back as a
                    // 64-bit integer. Convert.ToInt32 narrows it and would throw above
                    // int.MaxValue; the catch then turns that into 0.
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts every row in lodgements whatever its LodgementStatus, so lodgements that
        /// UpdateLodgementStatus has set to 99 are included. Like the other counters, it returns 0
        /// on any error.
        /// </summary>
        public int GetTotalLodgementsCount()
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string query = "SELECT COUNT(*) FROM lodgements";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    conn.Open();
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts every row in company with no date or status filter, so the result is the total
        /// number of companies held, not a count limited to recent ones.
        /// </summary>
        public int GetNewCompaniesCount()
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string query = "SELECT COUNT(*) FROM company";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    conn.Open();
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts rows in cancellations, the table InsertCancelRecord writes to, so each successful
        /// InsertCancelRecord call raises this count by one.
        /// </summary>
        public int GetCancellationsCount()
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string query = "SELECT COUNT(*) FROM cancellations";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    conn.Open();
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns one row per person matching every filter that was supplied. Empty or null text
        /// filters and a null date are ignored, so calling with nothing set lists every person. The
        /// SQL text and its parameters are built by two parallel sets of checks that must stay in
        /// step. A clause added without its parameter, or the reverse, makes the command fail, and
        /// the method then returns an empty table.
        /// </summary>
        public DataTable SearchAssessors(string firstName, string lastName, DateTime? dob, string assessorNo = "")
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // Starts from person and left-joins assessor and company, so a person with no
                    // assessor row still appears, with null assessor and company columns. WHERE
                    // 1=1 lets every optional filter below be appended with a leading AND,
                    // whichever of them are present.
                    string sql = @"SELECT P.PersonID, A.AssessorID, A.AssessorNumber, P.FirstName, P.LastName, P.Email, P.Telephone, C.CompanyName, A.Active, A.DateJoined 
                                   FROM person P
                                   LEFT JOIN assessor A ON P.PersonID = A.PersonID
                                   LEFT JOIN company C ON A.CompanyId = C.CompanyId
                                   WHERE 1=1";

                    if (!string.IsNullOrEmpty(firstName))
                        sql += " AND P.FirstName LIKE @FirstName";
                    if (!string.IsNullOrEmpty(lastName))
                        sql += " AND P.LastName LIKE @LastName";
                    // Both sides go through DATE(), so any time part of the stored DOB or of the
                    // argument is ignored and only the calendar day is compared.
                    if (dob != null)
                        sql += " AND DATE(P.DOB) = DATE(@DOB)";
                    // The assessor columns come from a left join, so setting this filter drops
                    // every person without an assessor row. Their null AssessorNumber never
                    // satisfies LIKE.
                    if (!string.IsNullOrEmpty(assessorNo))
                        sql += " AND A.AssessorNumber LIKE @AssessorNo";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    // Text filters are wrapped in % on both sides to give a contains-match. For
                    // example, firstName "an" becomes "%an%" and matches any first name containing
                    // "an". A % or _ in the input is passed through and acts as a LIKE wildcard.
                    if (!string.IsNullOrEmpty(firstName))
                        cmd.Parameters.AddWithValue("@FirstName", "%" + firstName + "%");
                    if (!string.IsNullOrEmpty(lastName))
                        cmd.Parameters.AddWithValue("@LastName", "%" + lastName + "%");
                    // Only the date part is sent, matching the DATE() comparison in the clause.
                    if (dob != null)
                        cmd.Parameters.AddWithValue("@DOB", dob.Value.Date);
                    if (!string.IsNullOrEmpty(assessorNo))
                        cmd.Parameters.AddWithValue("@AssessorNo", "%" + assessorNo + "%");

                    // The adapter opens the closed connection itself and closes it again after
                    // Fill, so this method never calls conn.Open.
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                }
                catch (Exception ex)
                {
                    // On error the table is returned as it stands, normally empty and without
                    // columns. Callers should check the row count rather than rely on the schema.
                    Console.WriteLine(ex.Message);
                }
            }
            return dt;
        }

        /// <summary>
        /// Adds one row to Cancellations from the supplied values. With no try block here, a
        /// connection or constraint failure throws to the caller. It does not change the lodgement
        /// itself. UpdateLodgementStatus does that in a separate call on its own connection, so the
        /// two writes share no transaction and either can succeed without the other.
        /// </summary>
        public void InsertCancelRecord(int lodgementID, string uprn, string country, string rrn, DateTime? dateCancelled, string eacertificateNo, string reason, string staff)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = @"
                INSERT INTO Cancellations (LodgementID, UPRN, Country, RRN, DateCancelled, EacertificateNO, Reason, Staff)
                VALUES (@LodgementID, @UPRN, @Country, @RRN, @DateCancelled, @EacertificateNO, @Reason, @Staff)";

                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@LodgementID", lodgementID);
                    cmd.Parameters.AddWithValue("@UPRN", uprn);
                    cmd.Parameters.AddWithValue("@Country", country);
                    cmd.Parameters.AddWithValue("@RRN", rrn);
                    // A null dateCancelled is stored as SQL NULL. GetAllCancellations sorts such
                    // rows after every dated row, because MySQL treats NULL as lowest in a
                    // descending sort.
                    cmd.Parameters.AddWithValue("@DateCancelled", dateCancelled.HasValue ? dateCancelled.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@EacertificateNO", eacertificateNo);
                    cmd.Parameters.AddWithValue("@Reason", reason);
                    cmd.Parameters.AddWithValue("@Staff", staff);

                    // The connection is opened only after all parameters are set, so it is held
                    // just for the single insert.
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the lodgement rows whose RRN equals the argument and whose LodgementStatus is 1,
        /// 10, 20 or 99; any other status is filtered out. 99 is the value UpdateLodgementStatus
        /// writes, so a lodgement already set that way is still returned. On error the result is an
        /// empty table.
        /// </summary>
        public DataTable GetLodgement(string rrn)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // SELECT * returns every lodgements column, so the DataTable's columns follow
                    // the table's schema and change with it.
                    string sql = "SELECT * from Lodgements WHERE RRN = @RRN and LodgementStatus in (1,10,20,99)";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@RRN", rrn);

                    // Because the connection is already open, Fill leaves it open afterwards, and
                    // the using block closes it.
                    conn.Open();
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return dt;
        }

        /// <summary>
        /// Sets LodgementStatus to 99 and CancelDate to the current local time for one LodgementID.
        /// It returns true whenever the statement runs, even if no row has that ID, because the
        /// affected-row count from ExecuteNonQuery is not checked. False means an exception was
        /// caught.
        /// </summary>
        public bool UpdateLodgementStatus(int lodgementID)
        {
            bool result = false;
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Update lodgements set LodgementStatus = 99, CancelDate = @date where LodgementID = @LodgementID";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@LodgementID", lodgementID);
                    // DateTime.Now is the clock of the machine running this code, not the database
                    // server's, so CancelDate follows that machine's time zone.
                    cmd.Parameters.AddWithValue("@date", DateTime.Now);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    result = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every row in Cancellations, newest DateCancelled first, in a DataTable whose
        /// columns mirror the table. Errors give an empty table.
        /// </summary>
        public DataTable GetAllCancellations()
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "SELECT * FROM Cancellations ORDER BY DateCancelled DESC";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    conn.Open();
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return dt;
        }

        /// <summary>
        /// Writes newPassword into Assessor.password exactly as passed. No hashing or salting
        /// happens in this method, so the caller supplies the stored form. An unknown assessorId
        /// changes nothing, and errors are only logged, so the caller gets no signal either way.
        /// </summary>
        public void UpdatePassword(int assessorId, string newPassword)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "UPDATE Assessor SET password = @Newpassword WHERE AssessorID = @AssessorId";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@AssessorId", assessorId);
                    cmd.Parameters.AddWithValue("@Newpassword", newPassword);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks up AssessorID by exact AssessorNumber. It returns 0 in three cases: no row matches
        /// (ExecuteScalar gives null), the stored value is NULL (the conversion throws and is
        /// caught), or the database call fails. So 0 also means not found.
        /// </summary>
        public int GetAssessorID(string assessorNo)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "SELECT AssessorID FROM Assessor WHERE AssessorNumber = @AssessorNo";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@AssessorNo", assessorNo);
                    conn.Open();
                    object res = cmd.ExecuteScalar();
                    // If several assessors share the number, ExecuteScalar returns the ID from the
                    // first row the server sends, with no defined order.
                    if (res != null)
                        return Convert.ToInt32(res);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds an assessor's salt by joining assessorsalt to Assessor on AssessorID and matching
        /// AssessorNumber exactly. It returns the first Saltvalue found. When there is no salt row
        /// or the query fails, it returns an empty string, so callers cannot tell those cases
        /// apart.
        /// </summary>
        public string GetAssessorSalt(string AssessorNO)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = " SELECT Saltvalue " +
                                 " FROM " +
                                 " assessorsalt  L " +
                                 " Inner join Assessor A on a.AssessorID  = L.AssessorID " +
                                 "  where A.AssessorNumber  = @AssessorNO ";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@AssessorNO", AssessorNO);
                    conn.Open();
                    object res = cmd.ExecuteScalar();
                    if (res != null)
                        return res.ToString();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return "";
        }

        /// <summary>
        /// Stores a salt for an assessor by ID. INSERT ... ON DUPLICATE KEY UPDATE replaces
        /// Saltvalue only when the new row collides with an existing unique key, and otherwise
        /// inserts. Whether an earlier salt is replaced therefore depends on assessorsalt having a
        /// unique key over AssessorID. Errors are only logged.
        /// </summary>
        public void UpdateAssessorSalt(int assessorId, string salt)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "INSERT INTO assessorsalt (AssessorID, Saltvalue) " +
                                 "VALUES (@AID, @Salt) " +
                                 "ON DUPLICATE KEY UPDATE Saltvalue = @Salt";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@AID", assessorId);
                    // @Salt appears twice in the SQL, in VALUES and in the UPDATE clause, and this
                    // one parameter binds both.
                    cmd.Parameters.AddWithValue("@Salt", salt);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds a full Assessor for one AssessorID, or returns null when no row matches or the
        /// main query fails. After the assessor row is mapped, a helper with its own connection
        /// loads each related section. Each helper call sits in its own empty catch, so a failing
        /// section leaves that property at its default while the rest still load.
        /// </summary>
        public Classes.Assessor GetAssessorByID(int id)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // 1. Fetch Basic Assessor Info
                    string sql = "SELECT * FROM assessor WHERE AssessorID = @ID";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@ID", id);

                    conn.Open();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read. If there is none, control falls through to
                        // the final return null.
                        if (reader.Read())
                        {
                            // Every column is read by name, so a column missing from the table
                            // throws, and the method returns null. Null text columns become empty
                            // strings, null IDs 0 and null flags false. A null CertificateDate
                            // becomes the time of loading, so these fields never hold nulls after
                            // a load.
                            Classes.Assessor assessor = new Classes.Assessor
                            {
                                AssessorId = reader["AssessorID"] != DBNull.Value ? Convert.ToInt32(reader["AssessorID"]) : 0,
                                AssessorNo = reader["AssessorNumber"]?.ToString() ?? "",
                                UserName = reader["UserName"]?.ToString() ?? "",
                                Password = reader["Password"]?.ToString() ?? "",
                                PersonId = reader["PersonID"] != DBNull.Value ? Convert.ToInt32(reader["PersonID"]) : 0,
                                CompanyId = reader["CompanyId"] != DBNull.Value ? Convert.ToInt32(reader["CompanyId"]) : 0,
                                Email = reader["Email"]?.ToString() ?? "",
                                Telephone = reader["Telephone"]?.ToString() ?? "",
                                Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]),
                                MemberAddress = new Address
                                {
                                    AddressLine1 = reader["AddressLine1"]?.ToString() ?? "",
                                    AddressLine2 = reader["AddressLine2"]?.ToString() ?? "",
                                    AddressLine3 = reader["AddressLine3"]?.ToString() ?? "",
                                    City = reader["City"]?.ToString() ?? "",
                                    Postcode = reader["Postcode"]?.ToString() ?? "",
                                },
                                ZalrevioInsurance = reader["ZalrevioInsurance"] != DBNull.Value && Convert.ToBoolean(reader["ZalrevioInsurance"]),
                                PersonalAddressOnRegister = reader["PersonalAddressOnRegister"] != DBNull.Value && Convert.ToBoolean(reader["PersonalAddressOnRegister"]),
                                CertificationDate = reader["CertificateDate"] != DBNull.Value ? Convert.ToDateTime(reader["CertificateDate"]) : DateTime.Now
                            };

                            // The reader is closed before the helpers run. The outer connection
                            // stays open until its using block ends, so while sections load, two
                            // connections are held at once.
                            reader.Close();

                            int assessorId = assessor.AssessorId;
                            // PersonId from the row is passed to GetAssessorDocuments, so
                            // documents stored against the person, not only the assessor, are
                            // found.
                            int personId = assessor.PersonId;

                            // 2. Fetch Strands
                            try { assessor.Strands = GetAssessorStrands(assessorId); } catch { }

                            // 3. Fetch Status
                            try { assessor.AssessorStatus = GetAssessorStatus(assessorId); } catch { }

                            // 4. Fetch Qualifications
                            try { assessor.AssessorQualifications = GetAssessorQualifications(assessorId); } catch { }

                            // 5. Fetch Documents
                            try { assessor.Documents = GetAssessorDocuments(assessorId, personId); } catch { }

                            // 6. Fetch Notes
                            try { assessor.NotesList = GetNotes(assessorId); } catch { }

                            // 7. Fetch Suspensions
                            try { assessor.Suspensions = GetSuspensions(assessorId); } catch { }

                            // 8. Fetch Insurance (Commercial & Domestic) for the COMPANY
                            try { assessor.DomInsurance = GetAssessorInsurance(assessor.CompanyId, "Domestic"); } catch { }
                            // Insurance is looked up by the assessor's CompanyId, not AssessorID,
                            // so assessors in the same company share these records. With CompanyId
                            // 0 both calls return empty Insurance objects without querying.
                            try { assessor.ComInsurance = GetAssessorInsurance(assessor.CompanyId, "Commercial"); } catch { }

                            // Returning inside the using blocks still disposes the reader and the
                            // connection.
                            return assessor;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message carries the method name, so console output shows which loader
                    // failed; callers still see only null.
                    Console.WriteLine("Error in GetAssessorByID: " + ex.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Performs the same load as GetAssessorByID but selects by PersonID. If one person has
        /// several assessor rows, only the first row the query returns is used, in no defined
        /// order. The column mapping and section loads repeat those in GetAssessorByID, so a column
        /// or section change must be made in both.
        /// </summary>
        public Classes.Assessor GetAssessorByPersonID(int personId)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // 1. Fetch Basic Assessor Info
                    string sql = "SELECT * FROM assessor WHERE PersonID = @PID";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@PID", personId);

                    conn.Open();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Classes.Assessor assessor = new Classes.Assessor
                            {
                                AssessorId = reader["AssessorID"] != DBNull.Value ? Convert.ToInt32(reader["AssessorID"]) : 0,
                                AssessorNo = reader["AssessorNumber"]?.ToString() ?? "",
                                UserName = reader["UserName"]?.ToString() ?? "",
                                Password = reader["Password"]?.ToString() ?? "",
                                PersonId = reader["PersonID"] != DBNull.Value ? Convert.ToInt32(reader["PersonID"]) : 0,
                                CompanyId = reader["CompanyId"] != DBNull.Value ? Convert.ToInt32(reader["CompanyId"]) : 0,
                                Email = reader["Email"]?.ToString() ?? "",
                                Telephone = reader["Telephone"]?.ToString() ?? "",
                                Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]),
                                MemberAddress = new Address
                                {
                                    AddressLine1 = reader["AddressLine1"]?.ToString() ?? "",
                                    AddressLine2 = reader["AddressLine2"]?.ToString() ?? "",
                                    AddressLine3 = reader["AddressLine3"]?.ToString() ?? "",
                                    City = reader["City"]?.ToString() ?? "",
                                    Postcode = reader["Postcode"]?.ToString() ?? "",
                                },
                                ZalrevioInsurance = reader["ZalrevioInsurance"] != DBNull.Value && Convert.ToBoolean(reader["ZalrevioInsurance"]),
                                PersonalAddressOnRegister = reader["PersonalAddressOnRegister"] != DBNull.Value && Convert.ToBoolean(reader["PersonalAddressOnRegister"]),
                                CertificationDate = reader["CertificateDate"] != DBNull.Value ? Convert.ToDateTime(reader["CertificateDate"]) : DateTime.Now
                            };

                            reader.Close();

                            int assessorId = assessor.AssessorId;
                            // Taken from the row rather than the argument. Both hold the same
                            // value here, because the row was selected by that PersonID.
                            int personIdActual = assessor.PersonId;

                            // 2. Fetch Strands
                            try { assessor.Strands = GetAssessorStrands(assessorId); } catch { }

                            // 3. Fetch Status
                            try { assessor.AssessorStatus = GetAssessorStatus(assessorId); } catch { }

                            // 4. Fetch Qualifications
                            try { assessor.AssessorQualifications = GetAssessorQualifications(assessorId); } catch { }

                            // 5. Fetch Documents
                            try { assessor.Documents = GetAssessorDocuments(assessorId, personIdActual); } catch { }

                            // 6. Fetch Notes
                            try { assessor.NotesList = GetNotes(assessorId); } catch { }

                            // 7. Fetch Suspensions
                            try { assessor.Suspensions = GetSuspensions(assessorId); } catch { }

                            // 8. Fetch Insurance (Commercial & Domestic) for the COMPANY
                            try { assessor.DomInsurance = GetAssessorInsurance(assessor.CompanyId, "Domestic"); } catch { }
                            try { assessor.ComInsurance = GetAssessorInsurance(assessor.CompanyId, "Commercial"); } catch { }

                            return assessor;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in GetAssessorByPersonID: " + ex.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns one Strand per entry of the mapping below, whatever the table holds: either the
        /// first stored row matching that strand type or an empty, unselected placeholder. Stored
        /// rows whose type matches no entry are dropped, and only the first row per type is used.
        /// It has no try block; GetAssessorByID and GetAssessorByPersonID catch its errors.
        /// </summary>
        private List<Strand> GetAssessorStrands(int assessorId)
        {
            var strands = new List<Strand>();

            // Internal list to hold all raw strand records from DB
            List<Strand> allDbStrands = new List<Strand>();

            // Map: UI Display Name => DB Strand Type Name
            // We search for variations because the DB might be inconsistent (Com vs Commercial)
            Dictionary<string, string> mapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Commercial", "Com" },
                { "DEC", "DEC" },
                { "SAP", "SAP" },
                { "Air Conditioning", "AirCon" }
            };

            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                // Reads every strand row for the assessor, active or not. A strand deactivated by
                // AddSuspension is therefore still returned, with IsSelected false.
                string sql = "SELECT * FROM assessorstrands WHERE AssessorID = @ID";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@ID", assessorId);
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Null DateJoined and RenewalDate become the current time, while a null
                        // PreviousRenewalDate stays null. Active feeds IsSelected, which later
                        // decides whether EditAssessor keeps, inserts or deletes the strand.
                        allDbStrands.Add(new Strand
                        {
                            StrandId = reader["Strandid"] != DBNull.Value ? Convert.ToInt32(reader["Strandid"]) : 0,
                            StrandType = reader["StrandType"]?.ToString() ?? "",
                            JoinedDate = reader["DateJoined"] != DBNull.Value ? Convert.ToDateTime(reader["DateJoined"]) : DateTime.Now,
                            RenewalDate = reader["RenewalDate"] != DBNull.Value ? Convert.ToDateTime(reader["RenewalDate"]) : DateTime.Now,
                            PreviousRenewalDate = reader["PreviousRenewalDate"] != DBNull.Value ? Convert.ToDateTime(reader["PreviousRenewalDate"]) : null,
                            TrainedBy = reader["TrainedBy"]?.ToString() ?? "",
                            IsSelected = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"])
                        });
                    }
                }
            }

            // Match DB types to UI Types
            foreach (var kvp in mapping)
            {
                string uiType = kvp.Key;
                string dbType = kvp.Value;

                // Find record where DB type matches either the UI Key or the Value (DB standard)
                var match = allDbStrands.FirstOrDefault(s =>
                    s.StrandType.Equals(uiType, StringComparison.OrdinalIgnoreCase) ||
                    s.StrandType.Equals(dbType, StringComparison.OrdinalIgnoreCase));

                if (match != null)
                {
                    // IMPORTANT: Overwrite DB type with UI type so the View loop (which expects Key names) works correctly
                    match.StrandType = uiType;
                    // The stored row keeps its StrandId, so EditAssessor later updates or deletes
                    // that row rather than inserting a new one.
                    strands.Add(match);
                }
                else
                {
                    // Create empty record if missing
                    strands.Add(new Strand { StrandType = uiType, IsSelected = false });
                }
            }
            return strands;
        }

        /// <summary>
        /// Reads the first assessorstatus row for the assessor. If there is none, it returns a new
        /// AssessorStatuses with that class's own defaults. The pub column fills statusDEC, and
        /// EditAssessor and AddAssessor write statusDEC back to pub, so all three must stay
        /// aligned. Errors throw to the loaders, which catch them.
        /// </summary>
        private AssessorStatuses GetAssessorStatus(int assessorId)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = "SELECT * FROM assessorstatus WHERE AssessorID = @ID";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@ID", assessorId);
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new AssessorStatuses
                        {
                            statusSAP = reader["SAP"]?.ToString() ?? "",
                            statusLevel3 = reader["Level3"]?.ToString() ?? "",
                            statusLevel4 = reader["Level4"]?.ToString() ?? "",
                            statusLevel5 = reader["Level5"]?.ToString() ?? "",
                            statusDEC = reader["pub"]?.ToString() ?? "",
                            statusSP3 = reader["SP3"]?.ToString() ?? "",
                            statusAC4 = reader["AC4"]?.ToString() ?? ""
                        };
                    }
                }
            }
            return new AssessorStatuses();
        }

        /// <summary>
        /// Reads the first assessorqualification row for the assessor into flags and optional
        /// dates, or returns a default AssessorQualifications when there is no row. Each flag is
        /// true only for a non-null value that converts to true, and each date is null when its
        /// column is NULL. Column names here must match those EditAssessor updates and AddAssessor
        /// inserts.
        /// </summary>
        private AssessorQualifications GetAssessorQualifications(int assessorId)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = "SELECT * FROM assessorqualification WHERE AssessorId = @ID";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@ID", assessorId);
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new AssessorQualifications
                        {
                            NOS3 = reader["NOS3"] != DBNull.Value && Convert.ToBoolean(reader["NOS3"]),
                            NOS4 = reader["NOS4"] != DBNull.Value && Convert.ToBoolean(reader["NOS4"]),
                            NOS5 = reader["NOS5"] != DBNull.Value && Convert.ToBoolean(reader["NOS5"]),
                            Pub = reader["Pub"] != DBNull.Value && Convert.ToBoolean(reader["Pub"]),
                            SAP = reader["SAP"] != DBNull.Value && Convert.ToBoolean(reader["SAP"]),
                            AC3 = reader["AC3"] != DBNull.Value && Convert.ToBoolean(reader["AC3"]),
                            AC4 = reader["AC4"] != DBNull.Value && Convert.ToBoolean(reader["AC4"]),

                            NOS3Apel = reader["NOS3Apel"] != DBNull.Value && Convert.ToBoolean(reader["NOS3Apel"]),
                            NOS4Apel = reader["NOS4Apel"] != DBNull.Value && Convert.ToBoolean(reader["NOS4Apel"]),
                            NOS5Apel = reader["NOS5Apel"] != DBNull.Value && Convert.ToBoolean(reader["NOS5Apel"]),
                            Sp3Apel = reader["Sp3Apel"] != DBNull.Value && Convert.ToBoolean(reader["Sp3Apel"]),
                            AC4Apel = reader["AC4Apel"] != DBNull.Value && Convert.ToBoolean(reader["AC4Apel"]),
                            DECApel = reader["DECApel"] != DBNull.Value && Convert.ToBoolean(reader["DECApel"]),
                            SAPApel = reader["SAPApel"] != DBNull.Value && Convert.ToBoolean(reader["SAPApel"]),

                            NOS3ApelDate = reader["NOS3ApelDate"] != DBNull.Value ? Convert.ToDateTime(reader["NOS3ApelDate"]) : null,
                            DECApelDate = reader["DECApelDate"] != DBNull.Value ? Convert.ToDateTime(reader["DECApelDate"]) : null,
                            SAPApelDate = reader["SAPApelDate"] != DBNull.Value ? Convert.ToDateTime(reader["SAPApelDate"]) : null,
                            NOS4ApelDate = reader["NOS4ApelDate"] != DBNull.Value ? Convert.ToDateTime(reader["NOS4ApelDate"]) : null,
                            NOS5ApelDate = reader["NOS5ApelDate"] != DBNull.Value ? Convert.ToDateTime(reader["NOS5ApelDate"]) : null,
                            SP3ApelDate = reader["SP3ApelDate"] != DBNull.Value ? Convert.ToDateTime(reader["SP3ApelDate"]) : null,
                            AC4ApelDate = reader["AC4ApelDate"] != DBNull.Value ? Convert.ToDateTime(reader["AC4ApelDate"]) : null
                        };
                    }
                }
            }
            return new AssessorQualifications();
        }

        /// <summary>
        /// Returns presence flags for an assessor's documents from the single matching
        /// persondocuments row with the highest DocumentID. When personId is above 0, rows stored
        /// only against the person also match, so a newer person row can win over an older assessor
        /// row. With personId 0, only AssessorID is matched.
        /// </summary>
        private AssessorDocuments GetAssessorDocuments(int assessorId, int personId = 0)
        {
            // Attempt to find documents linked to Assessor OR Person
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = "SELECT * FROM persondocuments WHERE AssessorID = @AID";
                if (personId > 0)
                    sql += " OR PersonID = @PID";

                // The optional OR clause is appended before ORDER BY, so it stays inside the
                // WHERE. LIMIT 1 then keeps only the newest match.
                sql += " ORDER BY DocumentID DESC LIMIT 1";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@AID", assessorId);
                // Added under the same personId > 0 test that added the clause, which keeps the
                // SQL and its parameters in step.
                if (personId > 0) cmd.Parameters.AddWithValue("@PID", personId);

                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Each flag is true when its column is non-null and greater than 0: a
                        // stored 2 gives true, while 0 or NULL gives false. The ApplicationForm
                        // column feeds AgreementForm, and EditAssessor and AddAssessor write
                        // AgreementForm back into ApplicationForm.
                        return new AssessorDocuments
                        {
                            Photo = reader["Photo"] != DBNull.Value && Convert.ToInt32(reader["Photo"]) > 0,
                            InsurancePolicy = reader["InsurancePolicy"] != DBNull.Value && Convert.ToInt32(reader["InsurancePolicy"]) > 0,
                            CRB = reader["CRB"] != DBNull.Value && Convert.ToInt32(reader["CRB"]) > 0,
                            AgreementForm = reader["ApplicationForm"] != DBNull.Value && Convert.ToInt32(reader["ApplicationForm"]) > 0,
                            CodeOfConduct = reader["codeOfConduct"] != DBNull.Value && Convert.ToInt32(reader["codeOfConduct"]) > 0,
                            Qualification = reader["QualificationCert"] != DBNull.Value && Convert.ToInt32(reader["QualificationCert"]) > 0,
                            Passport_DrivingLicense = reader["PassportLicence"] != DBNull.Value && Convert.ToInt32(reader["PassportLicence"]) > 0
                        };
                    }
                }
            }
            return new AssessorDocuments();
        }

        /// <summary>
        /// Returns the company's insurance row of the given type with the latest EndDate, or an
        /// empty Insurance. A companyId of 0 or less returns the empty object at once, without
        /// touching the database. Callers here pass "Domestic" or "Commercial", the same strings
        /// EditAssessor and AddAssessor write into InsuranceType.
        /// </summary>
        private Insurance GetAssessorInsurance(int companyId, string type)
        {
            if (companyId <= 0) return new Insurance();

            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                // Get the latest insurance for the company and type
                string sql = "SELECT * FROM insurance WHERE CompanyID = @CID AND InsuranceType = @Type ORDER BY EndDate DESC LIMIT 1";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@CID", companyId);
                cmd.Parameters.AddWithValue("@Type", type);

                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A null StartDate becomes now and a null EndDate one year from now, so a
                        // partly filled row loads with a one-year period. A null Cost becomes 0.
                        // Rows with a NULL EndDate sort last in the descending order, so any dated
                        // row is chosen before them.
                        return new Insurance
                        {
                            InsuranceId = reader["InsuranceID"] != DBNull.Value ? Convert.ToInt32(reader["InsuranceID"]) : 0,
                            StartDate = reader["StartDate"] != DBNull.Value ? Convert.ToDateTime(reader["StartDate"]) : DateTime.Now,
                            EndDate = reader["EndDate"] != DBNull.Value ? Convert.ToDateTime(reader["EndDate"]) : DateTime.Now.AddYears(1),
                            Insurer = reader["InsurerName"]?.ToString() ?? "",
                            PolicyNo = reader["PolicyNo"]?.ToString() ?? "",
                            PILimit = reader["PIlimit"]?.ToString() ?? "",
                            PLLimit = reader["PLLimit"]?.ToString() ?? "",
                            Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]),
                            Cost = reader["Cost"] != DBNull.Value ? Convert.ToDecimal(reader["Cost"]) : 0
                        };
                    }
                }
            }
            return new Insurance();
        }

        /// <summary>
        /// All seven writes run in one transaction, so either every table changes or none does. It
        /// returns true only after the commit. Any exception, including one from a null
        /// MemberAddress, AssessorStatus, AssessorQualifications, Documents, Strands or insurance
        /// object, rolls everything back and returns false.
        /// </summary>
        public bool EditAssessor(Classes.Assessor a)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // The connection is opened before the transaction, so every command below can
                    // join it. An exception from Open or BeginTransaction reaches the outer catch
                    // and gives false.
                    conn.Open();
                    using (MySqlTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // 1. Update Assessor
                            string sql = @"UPDATE assessor SET UserName=@UN, Email=@E, Telephone=@T, CompanyId=@CID, Active=@A, 
                             AddressLine1=@A1, AddressLine2=@A2, AddressLine3=@A3, City=@City, Postcode=@PC, Password=@P,
                                             ZalrevioInsurance=@KI, PersonalAddressOnRegister=@PAOR, CertificateDate=@CD
                                             WHERE AssessorID=@ID";
                            // Every listed column is rewritten from the object, so fields the
                            // caller did not load or change are stored as the object holds them.
                            MySqlCommand cmd = new MySqlCommand(sql, conn, trans);
                            cmd.Parameters.AddWithValue("@UN", a.UserName);
                            cmd.Parameters.AddWithValue("@E", a.Email);
                            cmd.Parameters.AddWithValue("@T", a.Telephone);
                            // CompanyId also keys both insurance writes below, so changing the
                            // company sends those writes to the new company's rows.
                            cmd.Parameters.AddWithValue("@CID", a.CompanyId);
                            cmd.Parameters.AddWithValue("@A", a.Active ? 1 : 0);
                            cmd.Parameters.AddWithValue("@A1", a.MemberAddress.AddressLine1 ?? "");
                            cmd.Parameters.AddWithValue("@A2", a.MemberAddress.AddressLine2 ?? "");
                            cmd.Parameters.AddWithValue("@A3", a.MemberAddress.AddressLine3 ?? "");
                            cmd.Parameters.AddWithValue("@City", a.MemberAddress.City ?? "");
                            cmd.Parameters.AddWithValue("@PC", a.MemberAddress.Postcode ?? "");
                            // The stored password is overwritten with the object's value, and a
                            // null becomes an empty string. The caller must therefore carry the
                            // current value through when the password is not being changed.
                            cmd.Parameters.AddWithValue("@P", a.Password ?? "");
                            cmd.Parameters.AddWithValue("@KI", a.ZalrevioInsurance ? 1 : 0);
                            cmd.Parameters.AddWithValue("@PAOR", a.PersonalAddressOnRegister ? 1 : 0);
                            // A CertificateDate that was NULL in the database was loaded as the
                            // load time, so saving writes that time back.
                            cmd.Parameters.AddWithValue("@CD", a.CertificationDate);
                            cmd.Parameters.AddWithValue("@ID", a.AssessorId);
                            cmd.ExecuteNonQuery();

                            // 2. Update Status
                            string statusSql = @"UPDATE assessorstatus SET SAP=@SAP, Level3=@L3, Level4=@L4, Level5=@L5, pub=@DEC, SP3=@SP3, AC4=@AC4 
                                                 WHERE AssessorID=@ID";
                            // If the assessor has no assessorstatus row, this statement changes
                            // nothing and raises no error. AddAssessor creates that row, so
                            // assessors added through this class have one.
                            MySqlCommand statusCmd = new MySqlCommand(statusSql, conn, trans);
                            statusCmd.Parameters.AddWithValue("@SAP", a.AssessorStatus.statusSAP);
                            statusCmd.Parameters.AddWithValue("@L3", a.AssessorStatus.statusLevel3);
                            statusCmd.Parameters.AddWithValue("@L4", a.AssessorStatus.statusLevel4);
                            statusCmd.Parameters.AddWithValue("@L5", a.AssessorStatus.statusLevel5);
                            statusCmd.Parameters.AddWithValue("@DEC", a.AssessorStatus.statusDEC);
                            statusCmd.Parameters.AddWithValue("@SP3", a.AssessorStatus.statusSP3);
                            statusCmd.Parameters.AddWithValue("@AC4", a.AssessorStatus.statusAC4);
                            statusCmd.Parameters.AddWithValue("@ID", a.AssessorId);
                            statusCmd.ExecuteNonQuery();

                            // 3. Update Qualifications
                            string qualSql = @"UPDATE assessorqualification SET 
                                               NOS3=@NOS3, NOS4=@NOS4, NOS5=@NOS5, Pub=@Pub, SAP=@SAP, AC3=@AC3, AC4=@AC4,
                                               NOS3Apel=@NOS3A, NOS4Apel=@NOS4A, NOS5Apel=@NOS5A, Sp3Apel=@SP3A, AC4Apel=@AC4A, DECApel=@DECA, SAPApel=@SAPA,
                                               NOS3ApelDate=@NOS3AD, DECApelDate=@DECAD, SAPApelDate=@SAPAD, NOS4ApelDate=@NOS4AD, NOS5ApelDate=@NOS5AD, SP3ApelDate=@SP3AD, AC4ApelDate=@AC4AD
                                               WHERE AssessorId=@ID";
                            // Like the status update, this needs an existing assessorqualification
                            // row. Nullable dates are cast to object so that ?? can substitute
                            // DBNull.Value, which gives SQL NULL for a missing date.
                            MySqlCommand qualCmd = new MySqlCommand(qualSql, conn, trans);
                            qualCmd.Parameters.AddWithValue("@NOS3", a.AssessorQualifications.NOS3 ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@NOS4", a.AssessorQualifications.NOS4 ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@NOS5", a.AssessorQualifications.NOS5 ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@Pub", a.AssessorQualifications.Pub ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@SAP", a.AssessorQualifications.SAP ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@AC3", a.AssessorQualifications.AC3 ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@AC4", a.AssessorQualifications.AC4 ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@NOS3A", a.AssessorQualifications.NOS3Apel ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@NOS4A", a.AssessorQualifications.NOS4Apel ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@NOS5A", a.AssessorQualifications.NOS5Apel ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@SP3A", a.AssessorQualifications.Sp3Apel ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@AC4A", a.AssessorQualifications.AC4Apel ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@DECA", a.AssessorQualifications.DECApel ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@SAPA", a.AssessorQualifications.SAPApel ? 1 : 0);
                            qualCmd.Parameters.AddWithValue("@NOS3AD", (object)a.AssessorQualifications.NOS3ApelDate ?? DBNull.Value);
                            qualCmd.Parameters.AddWithValue("@DECAD", (object)a.AssessorQualifications.DECApelDate ?? DBNull.Value);
                            qualCmd.Parameters.AddWithValue("@SAPAD", (object)a.AssessorQualifications.SAPApelDate ?? DBNull.Value);
                            qualCmd.Parameters.AddWithValue("@NOS4AD", (object)a.AssessorQualifications.NOS4ApelDate ?? DBNull.Value);
                            qualCmd.Parameters.AddWithValue("@NOS5AD", (object)a.AssessorQualifications.NOS5ApelDate ?? DBNull.Value);
                            qualCmd.Parameters.AddWithValue("@SP3AD", (object)a.AssessorQualifications.SP3ApelDate ?? DBNull.Value);
                            qualCmd.Parameters.AddWithValue("@AC4AD", (object)a.AssessorQualifications.AC4ApelDate ?? DBNull.Value);
                            qualCmd.Parameters.AddWithValue("@ID", a.AssessorId);
                            qualCmd.ExecuteNonQuery();

                            // 4. Update Documents
                            string docSql = @"INSERT INTO persondocuments (AssessorID, PersonID, Photo, InsurancePolicy, CRB, ApplicationForm, codeOfConduct, QualificationCert, PassportLicence) 
                                              VALUES (@AID, @PID, @Photo, @IP, @CRB, @AF, @COC, @QC, @PL)
                                              ON DUPLICATE KEY UPDATE 
                                              Photo=@Photo, InsurancePolicy=@IP, CRB=@CRB, ApplicationForm=@AF, codeOfConduct=@COC, QualificationCert=@QC, PassportLicence=@PL";
                            // Upserts the documents row. The UPDATE branch runs only if the new
                            // row collides with a unique key in persondocuments; otherwise each
                            // save adds a row. GetAssessorDocuments reads whichever matching row
                            // has the highest DocumentID.
                            MySqlCommand docCmd = new MySqlCommand(docSql, conn, trans);
                            docCmd.Parameters.AddWithValue("@AID", a.AssessorId);
                            docCmd.Parameters.AddWithValue("@PID", a.PersonId);
                            docCmd.Parameters.AddWithValue("@Photo", a.Documents.Photo ? 1 : 0);
                            docCmd.Parameters.AddWithValue("@IP", a.Documents.InsurancePolicy ? 1 : 0);
                            docCmd.Parameters.AddWithValue("@CRB", a.Documents.CRB ? 1 : 0);
                            docCmd.Parameters.AddWithValue("@AF", a.Documents.AgreementForm ? 1 : 0);
                            docCmd.Parameters.AddWithValue("@COC", a.Documents.CodeOfConduct ? 1 : 0);
                            docCmd.Parameters.AddWithValue("@QC", a.Documents.Qualification ? 1 : 0);
                            docCmd.Parameters.AddWithValue("@PL", a.Documents.Passport_DrivingLicense ? 1 : 0);
                            docCmd.ExecuteNonQuery();

                            // 5. Update Strands
                            // Map UI strand types to DB strand types (Commercial -> Com)
                            Dictionary<string, string> mapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                { "Commercial", "Com" },
                                { "DEC", "DEC" },
                                { "SAP", "SAP" },
                                { "Air Conditioning", "AirCon" }
                            };

                            // Iterates the strands as loaded by GetAssessorStrands, whose
                            // StrandType holds screen names. Each is mapped back to its stored
                            // short name, and a type not in the mapping is stored unchanged.
                            foreach (var s in a.Strands)
                            {
                                string dbStrandType = s.StrandType;
                                // For example, "Air Conditioning" becomes "AirCon" and "DEC" stays
                                // "DEC". Because the dictionary ignores case, "commercial" also
                                // becomes "Com".
                                if (mapping.ContainsKey(s.StrandType)) dbStrandType = mapping[s.StrandType];

                                if (s.IsSelected)
                                {
                                    // A StrandId above 0 marks a row loaded from assessorstrands;
                                    // any other value takes the insert branch.
                                    if (s.StrandId > 0)
                                    {
                                        // Update existing strand
                                        string strandSql = @"UPDATE assessorstrands SET DateJoined=@Joined, RenewalDate=@Renewal, PreviousRenewalDate=@PrevRenewal, TrainedBy=@Trained, Active=1
                                                             WHERE Strandid=@RID";
                                        // Rewrites the dates and the trainer and forces Active
                                        // back to 1, which also reactivates a strand that
                                        // AddSuspension had set to 0. StrandType is left as
                                        // stored.
                                        MySqlCommand strandCmd = new MySqlCommand(strandSql, conn, trans);
                                        strandCmd.Parameters.AddWithValue("@RID", s.StrandId);
                                        strandCmd.Parameters.AddWithValue("@Joined", s.JoinedDate);
                                        strandCmd.Parameters.AddWithValue("@Renewal", s.RenewalDate);
                                        strandCmd.Parameters.AddWithValue("@PrevRenewal", (object)s.PreviousRenewalDate ?? DBNull.Value);
                                        strandCmd.Parameters.AddWithValue("@Trained", s.TrainedBy ?? "");
                                        strandCmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        // Insert new strand
                                        string strandSql = @"INSERT INTO assessorstrands (AssessorID, StrandType, DateJoined, RenewalDate, PreviousRenewalDate, TrainedBy, Active)
                                                             VALUES (@AID, @Type, @Joined, @Renewal, @PrevRenewal, @Trained, 1)";
                                        MySqlCommand strandCmd = new MySqlCommand(strandSql, conn, trans);
                                        strandCmd.Parameters.AddWithValue("@AID", a.AssessorId);
                                        strandCmd.Parameters.AddWithValue("@Type", dbStrandType);
                                        strandCmd.Parameters.AddWithValue("@Joined", s.JoinedDate);
                                        strandCmd.Parameters.AddWithValue("@Renewal", s.RenewalDate);
                                        strandCmd.Parameters.AddWithValue("@PrevRenewal", (object)s.PreviousRenewalDate ?? DBNull.Value);
                                        strandCmd.Parameters.AddWithValue("@Trained", s.TrainedBy ?? "");
                                        strandCmd.ExecuteNonQuery();
                                    }
                                }
                                else
                                {
                                    // Delete deselected strand
                                    if (s.StrandId > 0)
                                    {
                                        // A deselected strand is deleted outright rather than
                                        // marked inactive. A deselected strand that was never
                                        // stored, with StrandId 0 or less, needs no write.
                                        string deleteSql = "DELETE FROM assessorstrands WHERE Strandid=@RID";
                                        MySqlCommand deleteCmd = new MySqlCommand(deleteSql, conn, trans);
                                        deleteCmd.Parameters.AddWithValue("@RID", s.StrandId);
                                        deleteCmd.ExecuteNonQuery();
                                    }
                                }
                            }

                            // 6. Update Commercial Insurance
                            string insSql = @"INSERT INTO insurance (CompanyID, InsuranceType, StartDate, EndDate, InsurerName, PolicyNo, PIlimit, PLLimit, Active)
                                                 VALUES (@CID, 'Commercial', @Start, @End, @Insurer, @Policy, @PI, @PL, 1)
                                                 ON DUPLICATE KEY UPDATE 
                                                 StartDate=@Start, EndDate=@End, InsurerName=@Insurer, PolicyNo=@Policy, PIlimit=@PI, PLLimit=@PL, Active=1";

                            // The commercial upsert leaves Cost untouched, unlike the domestic one
                            // below. Whether it updates an existing row or adds another depends on
                            // a unique key in insurance. GetAssessorInsurance reads the row with
                            // the latest EndDate. Rows are written for a.CompanyId even when it is
                            // 0, although GetAssessorInsurance never reads rows for a company id
                            // of 0 or less.
                            MySqlCommand insCmd = new MySqlCommand(insSql, conn, trans);
                            insCmd.Parameters.AddWithValue("@CID", a.CompanyId);
                            insCmd.Parameters.AddWithValue("@Start", a.ComInsurance.StartDate);
                            insCmd.Parameters.AddWithValue("@End", a.ComInsurance.EndDate);
                            insCmd.Parameters.AddWithValue("@Insurer", a.ComInsurance.Insurer ?? "");
                            insCmd.Parameters.AddWithValue("@Policy", a.ComInsurance.PolicyNo ?? "");
                            insCmd.Parameters.AddWithValue("@PI", a.ComInsurance.PILimit ?? "");
                            insCmd.Parameters.AddWithValue("@PL", a.ComInsurance.PLLimit ?? "");
                            insCmd.ExecuteNonQuery();

                            // 7. Update Domestic Insurance
                            string domSql = @"INSERT INTO insurance (CompanyID, InsuranceType, StartDate, EndDate, InsurerName, PolicyNo, PIlimit, PLLimit, Cost, Active)
                                                 VALUES (@CID, 'Domestic', @Start, @End, @Insurer, @Policy, @PI, @PL, @Cost, 1)
                                                 ON DUPLICATE KEY UPDATE 
                                                 StartDate=@Start, EndDate=@End, InsurerName=@Insurer, PolicyNo=@Policy, PIlimit=@PI, PLLimit=@PL, Cost=@Cost, Active=1";
                            // Uses the same pattern for Domestic, with Cost added. Cost comes from
                            // the object's decimal, which is 0 when the row was loaded from a
                            // NULL.
                            MySqlCommand domCmd = new MySqlCommand(domSql, conn, trans);
                            domCmd.Parameters.AddWithValue("@CID", a.CompanyId);
                            domCmd.Parameters.AddWithValue("@Start", a.DomInsurance.StartDate);
                            domCmd.Parameters.AddWithValue("@End", a.DomInsurance.EndDate);
                            domCmd.Parameters.AddWithValue("@Insurer", a.DomInsurance.Insurer ?? "");
                            domCmd.Parameters.AddWithValue("@Policy", a.DomInsurance.PolicyNo ?? "");
                            domCmd.Parameters.AddWithValue("@PI", a.DomInsurance.PILimit ?? "");
                            domCmd.Parameters.AddWithValue("@PL", a.DomInsurance.PLLimit ?? "");
                            domCmd.Parameters.AddWithValue("@Cost", a.DomInsurance.Cost);
                            domCmd.ExecuteNonQuery();


                            // Commit is the last step, so true means all seven writes are stored
                            // together.
                            trans.Commit();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            Console.WriteLine(ex.Message);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when opening the connection or starting the transaction fails;
                    // the inner catch already handles failures of the writes.
                    Console.WriteLine(ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the username is already used by an assessor. While editing, pass the
        /// assessor's own ID as excludeId so its current name does not count as taken. With
        /// excludeId 0 or less, every row counts. There is no try block, so a database error throws
        /// to the caller.
        /// </summary>
        public bool CheckAssessorUserName(string username, int excludeId = 0)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = "SELECT COUNT(*) FROM assessor WHERE UserName = @UN";
                if (excludeId > 0) sql += " AND AssessorID != @ID";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@UN", username);
                if (excludeId > 0) cmd.Parameters.AddWithValue("@ID", excludeId);

                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Creates an assessor and its related rows in one transaction, in this order: assessor,
        /// salt, status, qualifications, documents, both insurance rows when applicable, then
        /// strands. It returns true only after the commit; any failure rolls back and returns
        /// false. The generated ID is written into a.AssessorId before the later inserts use it,
        /// and it stays there even when the transaction is rolled back.
        /// </summary>
        public bool AddAssessor(Classes.Assessor a)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // Opened before the transaction so every insert can join it. A failure here
                    // lands in the outer catch and returns false.
                    conn.Open();
                    using (MySqlTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // 1. Insert into assessor table first
                            string sql = @"INSERT INTO assessor (AssessorNumber, UserName, Password, PersonID, Email, Telephone, 
                                             AddressLine1, AddressLine2, AddressLine3, City, Postcode, CompanyId, Active, CertificateDate, ZalrevioInsurance, PersonalAddressOnRegister) 
                                             VALUES (@AN, @UN, @P, @PID, @E, @T, @A1, @A2, @A3, @City, @PC, @CID, @Active, @Date, @KI, @PAOR);
                                             SELECT LAST_INSERT_ID();";

                            // The command holds two statements. The INSERT returns no result set,
                            // so ExecuteScalar reads the single value from SELECT
                            // LAST_INSERT_ID(): the ID generated by this connection's insert.
                            MySqlCommand cmd = new MySqlCommand(sql, conn, trans);
                            cmd.Parameters.AddWithValue("@AN", a.AssessorNo);
                            cmd.Parameters.AddWithValue("@UN", a.UserName);
                            cmd.Parameters.AddWithValue("@P", a.Password);
                            cmd.Parameters.AddWithValue("@PID", a.PersonId);
                            cmd.Parameters.AddWithValue("@E", a.Email);
                            cmd.Parameters.AddWithValue("@T", a.Telephone);
                            cmd.Parameters.AddWithValue("@A1", a.MemberAddress.AddressLine1 ?? "");
                            cmd.Parameters.AddWithValue("@A2", a.MemberAddress.AddressLine2 ?? "");
                            cmd.Parameters.AddWithValue("@A3", a.MemberAddress.AddressLine3 ?? "");
                            cmd.Parameters.AddWithValue("@City", a.MemberAddress.City ?? "");
                            cmd.Parameters.AddWithValue("@PC", a.MemberAddress.Postcode ?? "");
                            cmd.Parameters.AddWithValue("@CID", a.CompanyId);
                            cmd.Parameters.AddWithValue("@Active", a.Active ? 1 : 0);
                            cmd.Parameters.AddWithValue("@Date", a.CertificationDate);
                            cmd.Parameters.AddWithValue("@KI", a.ZalrevioInsurance ? 1 : 0);
                            cmd.Parameters.AddWithValue("@PAOR", a.PersonalAddressOnRegister ? 1 : 0);

                            object newId = cmd.ExecuteScalar();
                            // A null result is turned into an exception, so the catch below rolls
                            // back the assessor row instead of continuing without an ID.
                            if (newId == null) throw new Exception("Failed to get Assessor ID");
                            a.AssessorId = Convert.ToInt32(newId);

                            // 2. Insert into assessorsalt
                            string saltSql = "INSERT INTO assessorsalt (Saltvalue, AssessorID) VALUES (@Salt, @AID)";
                            MySqlCommand cmdSalt = new MySqlCommand(saltSql, conn, trans);
                            // A null Saltvalue is stored as an empty string, so the new assessor
                            // still gets a salt row. GetAssessorSalt and UpdateAssessorSalt find
                            // that row by its AssessorID.
                            cmdSalt.Parameters.AddWithValue("@Salt", a.Saltvalue ?? "");
                            cmdSalt.Parameters.AddWithValue("@AID", a.AssessorId);
                            cmdSalt.ExecuteNonQuery();

                            // 3. Insert into assessorstatus
                            string statusSql = @"INSERT INTO assessorstatus (AssessorID, SAP, Level3, Level4, Level5, pub, SP3, AC4) 
                                                 VALUES (@AID, @SAP, @L3, @L4, @L5, @DEC, @SP3, @AC4)";
                            MySqlCommand cmdStatus = new MySqlCommand(statusSql, conn, trans);
                            cmdStatus.Parameters.AddWithValue("@AID", a.AssessorId);
                            // Unlike EditAssessor, each status value has a null fallback, so a new
                            // assessor never gets NULL status columns from here.
                            cmdStatus.Parameters.AddWithValue("@SAP", a.AssessorStatus.statusSAP ?? "");
                            cmdStatus.Parameters.AddWithValue("@L3", a.AssessorStatus.statusLevel3 ?? "");
                            cmdStatus.Parameters.AddWithValue("@L4", a.AssessorStatus.statusLevel4 ?? "");
                            cmdStatus.Parameters.AddWithValue("@L5", a.AssessorStatus.statusLevel5 ?? "");
                            cmdStatus.Parameters.AddWithValue("@DEC", a.AssessorStatus.statusDEC ?? "");
                            cmdStatus.Parameters.AddWithValue("@SP3", a.AssessorStatus.statusSP3 ?? "");
                            cmdStatus.Parameters.AddWithValue("@AC4", a.AssessorStatus.statusAC4 ?? "");
                            cmdStatus.ExecuteNonQuery();

                            // 4. Insert into assessorqualification
                            string qualSql = @"INSERT INTO assessorqualification (AssessorId, NOS3, NOS4, NOS5, Pub, SAP, AC3, AC4, 
                                                NOS3Apel, NOS4Apel, NOS5Apel, Sp3Apel, AC4Apel, DECApel, SAPApel,
                                                NOS3ApelDate, NOS4ApelDate, NOS5ApelDate, SP3ApelDate, AC4ApelDate, DECApelDate, SAPApelDate) 
                                                VALUES (@AID, @NOS3, @NOS4, @NOS5, @Pub, @SAP, @AC3, @AC4, @NOS3A, @NOS4A, @NOS5A, @SP3A, @AC4A, @DECA, @SAPA,
                                                @NOS3AD, @NOS4AD, @NOS5AD, @SP3AD, @AC4AD, @DECAD, @SAPAD)";
                            // Creates the qualification row that EditAssessor and AddSuspension
                            // later update by AssessorId. Without this row, their UPDATE
                            // statements would change nothing.
                            MySqlCommand cmdQual = new MySqlCommand(qualSql, conn, trans);
                            cmdQual.Parameters.AddWithValue("@AID", a.AssessorId);
                            cmdQual.Parameters.AddWithValue("@NOS3", a.AssessorQualifications.NOS3 ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@NOS4", a.AssessorQualifications.NOS4 ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@NOS5", a.AssessorQualifications.NOS5 ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@Pub", a.AssessorQualifications.Pub ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@SAP", a.AssessorQualifications.SAP ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@AC3", a.AssessorQualifications.AC3 ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@AC4", a.AssessorQualifications.AC4 ? 1 : 0);

                            cmdQual.Parameters.AddWithValue("@NOS3A", a.AssessorQualifications.NOS3Apel ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@NOS4A", a.AssessorQualifications.NOS4Apel ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@NOS5A", a.AssessorQualifications.NOS5Apel ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@SP3A", a.AssessorQualifications.Sp3Apel ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@AC4A", a.AssessorQualifications.AC4Apel ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@DECA", a.AssessorQualifications.DECApel ? 1 : 0);
                            cmdQual.Parameters.AddWithValue("@SAPA", a.AssessorQualifications.SAPApel ? 1 : 0);

                            cmdQual.Parameters.AddWithValue("@NOS3AD", (object)a.AssessorQualifications.NOS3ApelDate ?? DBNull.Value);
                            cmdQual.Parameters.AddWithValue("@NOS4AD", (object)a.AssessorQualifications.NOS4ApelDate ?? DBNull.Value);
                            cmdQual.Parameters.AddWithValue("@NOS5AD", (object)a.AssessorQualifications.NOS5ApelDate ?? DBNull.Value);
                            cmdQual.Parameters.AddWithValue("@SP3AD", (object)a.AssessorQualifications.SP3ApelDate ?? DBNull.Value);
                            cmdQual.Parameters.AddWithValue("@AC4AD", (object)a.AssessorQualifications.AC4ApelDate ?? DBNull.Value);
                            cmdQual.Parameters.AddWithValue("@DECAD", (object)a.AssessorQualifications.DECApelDate ?? DBNull.Value);
                            cmdQual.Parameters.AddWithValue("@SAPAD", (object)a.AssessorQualifications.SAPApelDate ?? DBNull.Value);
                            cmdQual.ExecuteNonQuery();

                            // 5. Insert into persondocuments
                            string docSql = @"INSERT INTO persondocuments (AssessorID, PersonID, Photo, InsurancePolicy, CRB, ApplicationForm, codeOfConduct, QualificationCert, PassportLicence) 
                                              VALUES (@AID, @PID, @Photo, @IP, @CRB, @AF, @COC, @QC, @PL)";
                            // Inserts a fresh documents row with both AssessorID and PersonID set,
                            // so GetAssessorDocuments finds it by either key.
                            MySqlCommand cmdDoc = new MySqlCommand(docSql, conn, trans);
                            cmdDoc.Parameters.AddWithValue("@AID", a.AssessorId);
                            cmdDoc.Parameters.AddWithValue("@PID", a.PersonId);
                            cmdDoc.Parameters.AddWithValue("@Photo", a.Documents.Photo ? 1 : 0);
                            cmdDoc.Parameters.AddWithValue("@IP", a.Documents.InsurancePolicy ? 1 : 0);
                            cmdDoc.Parameters.AddWithValue("@CRB", a.Documents.CRB ? 1 : 0);
                            cmdDoc.Parameters.AddWithValue("@AF", a.Documents.AgreementForm ? 1 : 0);
                            cmdDoc.Parameters.AddWithValue("@COC", a.Documents.CodeOfConduct ? 1 : 0);
                            cmdDoc.Parameters.AddWithValue("@QC", a.Documents.Qualification ? 1 : 0);
                            cmdDoc.Parameters.AddWithValue("@PL", a.Documents.Passport_DrivingLicense ? 1 : 0);
                            cmdDoc.ExecuteNonQuery();


                            // 7. Insert into insurance (Commercial) if ZalrevioInsurance is FALSE
                            if (!a.ZalrevioInsurance)
                            {
                                // Insurance rows are created only when ZalrevioInsurance is false.
                                // When it is true, this method writes no insurance, and
                                // GetAssessorInsurance returns empty objects unless rows already
                                // exist for that CompanyId.
                                string insSql = @"INSERT INTO insurance (CompanyID, InsuranceType, StartDate, EndDate, InsurerName, PolicyNo, PIlimit, PLLimit, Active)
                                                     VALUES (@CID, 'Commercial', @Start, @End, @Insurer, @Policy, @PI, @PL, 1)";
                                MySqlCommand cmdIns = new MySqlCommand(insSql, conn, trans);
                                cmdIns.Parameters.AddWithValue("@CID", a.CompanyId);
                                cmdIns.Parameters.AddWithValue("@Start", a.ComInsurance.StartDate);
                                cmdIns.Parameters.AddWithValue("@End", a.ComInsurance.EndDate);
                                cmdIns.Parameters.AddWithValue("@Insurer", a.ComInsurance.Insurer ?? "");
                                cmdIns.Parameters.AddWithValue("@Policy", a.ComInsurance.PolicyNo ?? "");
                                cmdIns.Parameters.AddWithValue("@PI", a.ComInsurance.PILimit ?? "");
                                cmdIns.Parameters.AddWithValue("@PL", a.ComInsurance.PLLimit ?? "");
                                cmdIns.ExecuteNonQuery();

                                // 8. Insert into insurance (Domestic) if ZalrevioInsurance is FALSE
                                string domSql = @"INSERT INTO insurance (CompanyID, InsuranceType, StartDate, EndDate, InsurerName, PolicyNo, PIlimit, PLLimit, Cost, Active)
                                                     VALUES (@CID, 'Domestic', @Start, @End, @Insurer, @Policy, @PI, @PL, @Cost, 1)";
                                MySqlCommand cmdDom = new MySqlCommand(domSql, conn, trans);
                                cmdDom.Parameters.AddWithValue("@CID", a.CompanyId);
                                cmdDom.Parameters.AddWithValue("@Start", a.DomInsurance.StartDate);
                                cmdDom.Parameters.AddWithValue("@End", a.DomInsurance.EndDate);
                                cmdDom.Parameters.AddWithValue("@Insurer", a.DomInsurance.Insurer ?? "");
                                cmdDom.Parameters.AddWithValue("@Policy", a.DomInsurance.PolicyNo ?? "");
                                cmdDom.Parameters.AddWithValue("@PI", a.DomInsurance.PILimit ?? "");
                                cmdDom.Parameters.AddWithValue("@PL", a.DomInsurance.PLLimit ?? "");
                                cmdDom.Parameters.AddWithValue("@Cost", a.DomInsurance.Cost);
                                cmdDom.ExecuteNonQuery();
                            }

                            // 9. Insert selected strands
                            InsertStrands(a.AssessorId, a.Strands, conn, trans);

                            // a.AssessorId now holds the committed ID, which the caller can use at
                            // once.
                            trans.Commit();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            Console.WriteLine(ex.Message);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return false;
        }

        // --- Note Operations ---
        public List<AssessorNote> GetNotes(int assessorId)
        {
            // Returns every note for the assessor, newest DateAdded first, or an empty list when
            // there are none. Errors throw; inside the assessor loaders this leaves NotesList at
            // its default. A null DateAdded shows as the time of reading.
            List<AssessorNote> list = new List<AssessorNote>();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = "SELECT * FROM assessornotes WHERE AssessorID = @AID ORDER BY DateAdded DESC";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@AID", assessorId);
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new AssessorNote
                        {
                            NoteId = reader["NoteID"] != DBNull.Value ? Convert.ToInt32(reader["NoteID"]) : 0,
                            Title = reader["Title"]?.ToString() ?? "",
                            Details = reader["Details"]?.ToString() ?? "",
                            DateAdded = reader["DateAdded"] != DBNull.Value ? Convert.ToDateTime(reader["DateAdded"]) : DateTime.Now
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Adds a note stamped with the local clock of the machine running this code; GetNotes
        /// orders by that stamp. Errors throw to the caller.
        /// </summary>
        public void AddNote(int assessorId, string title, string details)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = "INSERT INTO assessornotes (AssessorID, Title, Details, DateAdded) VALUES (@AID, @Title, @Details, @Date)";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@AID", assessorId);
                cmd.Parameters.AddWithValue("@Title", title);
                cmd.Parameters.AddWithValue("@Details", details);
                cmd.Parameters.AddWithValue("@Date", DateTime.Now);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        // --- Suspension Operations ---
        public List<AssessorSuspension> GetSuspensions(int assessorId)
        {
            // Returns every suspension for the assessor, latest StartDate first. A null EndDate
            // stays null, while a null StartDate becomes the time of reading. Errors throw to the
            // caller.
            List<AssessorSuspension> list = new List<AssessorSuspension>();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                string sql = "SELECT * FROM assessorsuspensions WHERE AssessorID = @AID ORDER BY StartDate DESC";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@AID", assessorId);
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new AssessorSuspension
                        {
                            SuspensionId = reader["SuspensionID"] != DBNull.Value ? Convert.ToInt32(reader["SuspensionID"]) : 0,
                            Reason = reader["Reason"]?.ToString() ?? "",
                            StartDate = reader["StartDate"] != DBNull.Value ? Convert.ToDateTime(reader["StartDate"]) : DateTime.Now,
                            EndDate = reader["EndDate"] != DBNull.Value ? Convert.ToDateTime(reader["EndDate"]) : (DateTime?)null,
                            Status = reader["Status"]?.ToString() ?? ""
                        });
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Inserts one assessorstrands row per selected strand through the caller's connection and
        /// transaction, so the rows commit or roll back with AddAssessor. Unselected strands are
        /// skipped, and a null or empty list inserts nothing.
        /// </summary>
        private void InsertStrands(int assessorId, List<Strand> strands, MySqlConnection connection, MySqlTransaction transaction)
        {
            if (strands == null || strands.Count == 0) return;

            // Map UI Type -> DB Type (Must match GetAssessorStrands logic)
            Dictionary<string, string> mapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Commercial", "Com" },
                { "DEC", "DEC" },
                { "SAP", "SAP" },
                { "Air Conditioning", "AirCon" }
            };

            // The SQL is built once, outside the loop. Each strand still gets a new command with
            // its own parameters, so values never carry over between strands.
            string sql = "INSERT INTO assessorstrands (AssessorID, StrandType, DateJoined, RenewalDate, PreviousRenewalDate, TrainedBy, Active) " +
                         "VALUES (@AID, @Type, @Joined, @Renew, @Prev, @Trained, 1)";

            foreach (var s in strands)
            {
                if (s.IsSelected)
                {
                    string typeToInsert = s.StrandType;
                    // Screen names become stored short names, for example "Commercial" becomes
                    // "Com". Unknown types are stored as given.
                    if (mapping.ContainsKey(s.StrandType)) typeToInsert = mapping[s.StrandType];

                    MySqlCommand cmd = new MySqlCommand(sql, connection, transaction);
                    cmd.Parameters.AddWithValue("@AID", assessorId);
                    cmd.Parameters.AddWithValue("@Type", typeToInsert);
                    cmd.Parameters.AddWithValue("@Joined", s.JoinedDate);
                    cmd.Parameters.AddWithValue("@Renew", s.RenewalDate);
                    cmd.Parameters.AddWithValue("@Prev", (object)s.PreviousRenewalDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Trained", s.TrainedBy ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // --- Dropdown & Suspension Methods ---

        public List<AssessorDropdownItem> GetAllAssessorsForDropdown()
        {
            // Lists active assessors that have a matching person row, ordered by last name and
            // then first name. Each item reads "FirstName LastName (AssessorNumber)". A NULL name
            // part prints as nothing, since DBNull formats as an empty string. Errors throw to the
            // caller.
            List<AssessorDropdownItem> list = new List<AssessorDropdownItem>();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                // Join with person to get names
                string sql = @"SELECT A.AssessorID, A.AssessorNumber, P.FirstName, P.LastName 
                               FROM assessor A 
                               JOIN person P ON A.PersonID = P.PersonID 
                               WHERE A.Active = 1
                               ORDER BY P.LastName, P.FirstName";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = $"{reader["FirstName"]} {reader["LastName"]}";
                        // A NULL AssessorNumber yields an empty string here, while a NULL
                        // AssessorID would make Convert.ToInt32 throw.
                        string no = reader["AssessorNumber"].ToString();
                        list.Add(new AssessorDropdownItem
                        {
                            AssessorId = Convert.ToInt32(reader["AssessorID"]),
                            DisplayName = $"{name} ({no})"
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reads all suspension reasons from suspensionreasons. If anything fails, the fourteen
        /// built-in reasons below are appended to whatever was already read. A failure partway
        /// through can therefore leave database rows followed by the full built-in list.
        /// </summary>
        public List<SuspensionReasonItem> GetSuspensionReasons()
        {
            List<SuspensionReasonItem> list = new List<SuspensionReasonItem>();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                // The query runs inside the try, so any failure, including a missing table or
                // column, switches to the built-in list.
                string sql = "SELECT * FROM suspensionreasons";
                try
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    conn.Open();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new SuspensionReasonItem
                            {
                                ReasonId = Convert.ToInt32(reader["SuspensionReasonID"]),
                                ReasonText = reader["Reason"].ToString()
                            });
                        }
                    }
                }
                catch
                {
                    // Fallback list if the reasons cannot be read
                    list.Add(new SuspensionReasonItem { ReasonId = 1, ReasonText = "General Complaint" });
                    // The built-in IDs run from 1 to 14 in this order and are returned as given,
                    // with no check against the table.
                    list.Add(new SuspensionReasonItem { ReasonId = 2, ReasonText = "Suspended by other scheme" });
                    list.Add(new SuspensionReasonItem { ReasonId = 3, ReasonText = "Revoked by other scheme" });
                    list.Add(new SuspensionReasonItem { ReasonId = 4, ReasonText = "Not Lodged for 12 Months" });
                    list.Add(new SuspensionReasonItem { ReasonId = 5, ReasonText = "Additional membership cancelled" });
                    list.Add(new SuspensionReasonItem { ReasonId = 6, ReasonText = "Certified In error" });
                    list.Add(new SuspensionReasonItem { ReasonId = 7, ReasonText = "Financial" });
                    list.Add(new SuspensionReasonItem { ReasonId = 8, ReasonText = "Unhappy with the Level of Service" });
                    list.Add(new SuspensionReasonItem { ReasonId = 9, ReasonText = "Left the Company/Industry" });
                    list.Add(new SuspensionReasonItem { ReasonId = 10, ReasonText = "Breach of the Conduct of Conduct" });
                    list.Add(new SuspensionReasonItem { ReasonId = 11, ReasonText = "Failure to supply a valid Basic Disclosure" });
                    list.Add(new SuspensionReasonItem { ReasonId = 12, ReasonText = "Audit - Complaint" });
                    list.Add(new SuspensionReasonItem { ReasonId = 13, ReasonText = "Unhappy with current fees" });
                    list.Add(new SuspensionReasonItem { ReasonId = 14, ReasonText = "Other" });
                }
            }
            return list;
        }

        /// <summary>
        /// Records a suspension and, for each strand flag set, deactivates that strand and clears
        /// its qualification flags, all in one transaction. It returns true after the commit and
        /// false after a rollback. Opening the connection and starting the transaction happen
        /// outside the try, so those failures throw to the caller instead of returning false.
        /// </summary>
        public bool AddSuspension(int assessorId, int reasonId, DateTime dateSuspended, bool sap, bool dec, bool commercial, bool airCon)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                conn.Open();
                using (MySqlTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // 1. Insert Suspension
                        string sqlSusp = "INSERT INTO assessorsuspensions (AssessorId, SuspensionReason, DateSuspended) " +
                                         "VALUES (@AID, @Reason, @Date)";
                        // SuspensionReason receives reasonId as a number and DateSuspended the
                        // date given.
                        MySqlCommand cmdSusp = new MySqlCommand(sqlSusp, conn, trans);
                        cmdSusp.Parameters.AddWithValue("@AID", assessorId);
                        cmdSusp.Parameters.AddWithValue("@Reason", reasonId);
                        cmdSusp.Parameters.AddWithValue("@Date", dateSuspended);
                        cmdSusp.ExecuteNonQuery();

                        // 2. Update Strands (Set Active = 0 for checked types)
                        string sqlStrand = "UPDATE assessorstrands SET Active = 0 WHERE AssessorID = @AID AND StrandType = @Type";

                        // Uses the stored short names "SAP", "DEC", "Com" and "AirCon", the same
                        // ones EditAssessor and InsertStrands write. A row stored under another
                        // spelling is not matched. Rows are deactivated, not deleted, and
                        // EditAssessor sets Active back to 1 the next time it saves the strand as
                        // selected.
                        if (sap)
                        {
                            MySqlCommand c = new MySqlCommand(sqlStrand, conn, trans);
                            c.Parameters.AddWithValue("@AID", assessorId);
                            c.Parameters.AddWithValue("@Type", "SAP");
                            c.ExecuteNonQuery();
                        }
                        if (dec)
                        {
                            MySqlCommand c = new MySqlCommand(sqlStrand, conn, trans);
                            c.Parameters.AddWithValue("@AID", assessorId);
                            c.Parameters.AddWithValue("@Type", "DEC");
                            c.ExecuteNonQuery();
                        }
                        if (commercial)
                        {
                            MySqlCommand c = new MySqlCommand(sqlStrand, conn, trans);
                            c.Parameters.AddWithValue("@AID", assessorId);
                            c.Parameters.AddWithValue("@Type", "Com");
                            c.ExecuteNonQuery();
                        }
                        if (airCon)
                        {
                            MySqlCommand c = new MySqlCommand(sqlStrand, conn, trans);
                            c.Parameters.AddWithValue("@AID", assessorId);
                            c.Parameters.AddWithValue("@Type", "AirCon");
                            c.ExecuteNonQuery();
                        }

                        // 3. Update Qualifications (Set to 0 for checked types)
                        string qualSql = @"UPDATE assessorqualification SET 
                                            SAP = CASE WHEN @SAP=1 THEN 0 ELSE SAP END,
                                            Pub = CASE WHEN @DEC=1 THEN 0 ELSE Pub END,
                                            NOS3 = CASE WHEN @Com=1 THEN 0 ELSE NOS3 END,
                                            NOS4 = CASE WHEN @Com=1 THEN 0 ELSE NOS4 END,
                                            NOS5 = CASE WHEN @Com=1 THEN 0 ELSE NOS5 END,
                                            AC3 = CASE WHEN @AC=1 THEN 0 ELSE AC3 END,
                                            AC4 = CASE WHEN @AC=1 THEN 0 ELSE AC4 END
                                            WHERE AssessorId = @AID";

                        // Each CASE keeps the current value unless its flag is 1. For example,
                        // with commercial true and the others false, NOS3, NOS4 and NOS5 become 0
                        // while SAP, Pub, AC3 and AC4 keep their values. The DEC flag clears Pub.
                        MySqlCommand qCmd = new MySqlCommand(qualSql, conn, trans);
                        qCmd.Parameters.AddWithValue("@AID", assessorId);
                        qCmd.Parameters.AddWithValue("@SAP", sap ? 1 : 0);
                        qCmd.Parameters.AddWithValue("@DEC", dec ? 1 : 0);
                        qCmd.Parameters.AddWithValue("@Com", commercial ? 1 : 0);
                        qCmd.Parameters.AddWithValue("@AC", airCon ? 1 : 0);
                        qCmd.ExecuteNonQuery();

                        // The suspension row, strand changes and qualification changes commit
                        // together; if any statement fails, none of them stays.
                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        Console.WriteLine("Suspension Error: " + ex.Message);
                        return false;
                    }
                }
            }
        }
    }
}
