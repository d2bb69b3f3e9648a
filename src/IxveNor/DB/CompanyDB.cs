/*
 * Reads and writes rows of the company table over MySQL, using a connection string read from
 * configuration. Each method opens its own connection in a using block, so no connection is held
 * between calls. Lists and searches go through FillTable and come back as a DataTable. Single
 * reads, inserts and updates map between columns and a Company, and AddParameters binds the same
 * named values for both the INSERT and the UPDATE.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using IxveNor.Classes;
using Microsoft.Extensions.Configuration;

namespace IxveNor.DB
{
    /// <summary>
    /// Data access for the company table. Like the other DB classes, errors are written to the
    /// console and turned into false, null or an empty table.
    /// </summary>
    public class CompanyDB
    {
        private readonly IConfiguration _configuration;
        private readonly string _connectionString;

        public CompanyDB(IConfiguration configuration)
        {
            _configuration = configuration;
            // Read once here and reused by every method; GetConnectionString returns null when
            // configuration has no entry of that name.
            _connectionString = _configuration.GetConnectionString("ZalrevioLive");
        }

        public DataTable GetAllCompanies()
        {
            // Passes null as the name, so FillTable binds no @Name parameter.
            return FillTable("SELECT * FROM company ORDER BY CompanyName", null);
        }

        /// <summary>
        /// Matches the name as a substring.
        /// </summary>
        public DataTable SearchCompanies(string name)
        {
            // Wraps the text in % on both sides, so 'orth' matches 'Northway Ltd'. A null name
            // concatenates to '%%', which matches every non-null name.
            return FillTable("SELECT * FROM company WHERE CompanyName LIKE @Name ORDER BY CompanyName", "%" + name + "%");
        }

        private DataTable FillTable(string sql, string name)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    if (name != null) cmd.Parameters.AddWithValue("@Name", name);
                    conn.Open();
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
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
        /// On success, CompanyId is set from the generated key.
        /// </summary>
        public bool AddCompany(Company company)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // The INSERT and the SELECT run as one command on one connection, so
                    // LAST_INSERT_ID returns the key this INSERT generated and not a key from
                    // another session.
                    string sql = @"INSERT INTO company (CompanyName, RegNo, Website, Telephone, Email, AddressLine1, AddressLine2, AddressLine3, City, Postcode)
                                   VALUES (@Name, @RegNo, @Website, @Telephone, @Email, @A1, @A2, @A3, @City, @PC);
                                   SELECT LAST_INSERT_ID();";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    AddParameters(cmd, company);
                    conn.Open();
                    // ExecuteScalar yields the SELECT's single value because the INSERT returns no
                    // rows. CompanyId is set only after the statement has run.
                    company.CompanyId = Convert.ToInt32(cmd.ExecuteScalar());
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            // Reached only after a caught exception; CompanyId then keeps the value it had before
            // the call.
            return false;
        }

        public bool EditCompany(Company company)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // Writes every column that AddParameters binds, so the whole stored record is
                    // overwritten from company, blanks included.
                    string sql = @"UPDATE company SET CompanyName = @Name, RegNo = @RegNo, Website = @Website, Telephone = @Telephone, Email = @Email,
                                   AddressLine1 = @A1, AddressLine2 = @A2, AddressLine3 = @A3, City = @City, Postcode = @PC
                                   WHERE CompanyID = @CompanyID";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    AddParameters(cmd, company);
                    // Added after AddParameters; the order does not matter because each value is
                    // bound by its name.
                    cmd.Parameters.AddWithValue("@CompanyID", company.CompanyId);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    // True means the statement ran; it is also returned when no row has that
                    // CompanyID.
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Binds the ten values that both the INSERT and the UPDATE use. A null string is sent as
        /// an empty string, and a null MainAddress is treated as an Address with empty lines, so
        /// none of these columns is written as NULL from here.
        /// </summary>
        private static void AddParameters(MySqlCommand cmd, Company company)
        {
            Address address = company.MainAddress ?? new Address();
            cmd.Parameters.AddWithValue("@Name", company.Name ?? "");
            cmd.Parameters.AddWithValue("@RegNo", company.RegNo ?? "");
            cmd.Parameters.AddWithValue("@Website", company.Website ?? "");
            cmd.Parameters.AddWithValue("@Telephone", company.Telephone ?? "");
            cmd.Parameters.AddWithValue("@Email", company.Email ?? "");
            cmd.Parameters.AddWithValue("@A1", address.AddressLine1 ?? "");
            cmd.Parameters.AddWithValue("@A2", address.AddressLine2 ?? "");
            cmd.Parameters.AddWithValue("@A3", address.AddressLine3 ?? "");
            cmd.Parameters.AddWithValue("@City", address.City ?? "");
            cmd.Parameters.AddWithValue("@PC", address.Postcode ?? "");
        }

        public Company GetCompanyByID(int companyId)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    MySqlCommand cmd = new MySqlCommand("SELECT * FROM company WHERE CompanyID = @CompanyID", conn);
                    cmd.Parameters.AddWithValue("@CompanyID", companyId);
                    conn.Open();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is mapped; when there is none, control falls
                        // through to return null.
                        if (reader.Read())
                        {
                            // Columns are read by name. A NULL column becomes an empty string,
                            // because DBNull's ToString returns an empty string.
                            return new Company
                            {
                                CompanyId = Convert.ToInt32(reader["CompanyID"]),
                                Name = reader["CompanyName"].ToString(),
                                RegNo = reader["RegNo"].ToString(),
                                Website = reader["Website"].ToString(),
                                Telephone = reader["Telephone"].ToString(),
                                Email = reader["Email"].ToString(),
                                MainAddress = new Address
                                {
                                    AddressLine1 = reader["AddressLine1"].ToString(),
                                    AddressLine2 = reader["AddressLine2"].ToString(),
                                    AddressLine3 = reader["AddressLine3"].ToString(),
                                    City = reader["City"].ToString(),
                                    Postcode = reader["Postcode"].ToString()
                                }
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            // Returned both when no row matched and when an exception was caught, so null alone
            // does not tell the two cases apart.
            return null;
        }
    }
}
