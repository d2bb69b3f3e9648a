/*
 * Reads and writes per-company rates for five strand types in MySQL. GetAllPricing pivots price
 * rows into one row per company, and UpdatePrice upserts one company and strand rate by counting
 * first and then choosing an update or an insert. Each call opens and disposes its own connection,
 * so the only state held is the connection string.
 */
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Net.Mail;

namespace IxveNor.DB
{
    /// <summary>
    /// Data access for the price table, one row per company and strand type, opened on the
    /// "ZalrevioLive" connection string.
    /// </summary>
    public class PriceDB
    {
        private readonly IConfiguration _configuration;
        private readonly string _connectionString;

        public PriceDB(IConfiguration configuration)
        {
            _configuration = configuration;
            // The string is read once at construction, so later configuration changes are not seen
            // by this instance.
            _connectionString = _configuration.GetConnectionString("ZalrevioLive");
        }

        public DataTable GetAllPricing()
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // The left join keeps companies with no price rows, whose rate columns come
                    // back null, and strand types other than the five named are dropped. For
                    // example, company 7 with SAP 1.5 and L5 2.0 yields SAP 1.5, L5 2.0, and nulls
                    // for Com, DEC and AirCon.
                    string sql = @"SELECT C.CompanyID, CompanyName, 
                                     MAX(CASE WHEN Strandtype = 'SAP' THEN Rate END) AS 'SAP',  
                                     MAX(CASE WHEN Strandtype = 'Com' THEN Rate END) AS 'Com',
                                     MAX(CASE WHEN Strandtype = 'L5' THEN Rate END) AS 'L5',
                                     MAX(CASE WHEN Strandtype = 'DEC' THEN Rate END) AS 'DEC', 
                                     MAX(CASE WHEN Strandtype = 'AirCon' THEN Rate END) AS 'AirCon' 
                                     FROM company C 
                                     LEFT OUTER JOIN price P ON c.CompanyID = p.CompanyID 
                                     GROUP BY C.CompanyID, CompanyName";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    conn.Open();

                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                }
                catch (Exception ex)
                {

                    // The error is printed and rethrown, so callers get the exception rather than
                    // an empty table.
                    Console.WriteLine(ex.Message);
                    throw;
                }

            }
            return dt;
        }

        public bool UpdatePrice(int companyID, string strandType, double rate, int active = 1)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    conn.Open();

                    string checkSql = "SELECT COUNT(*) FROM price WHERE CompanyId = @CompanyId AND StrandType = @Strand";
                    MySqlCommand checkCmd = new MySqlCommand(checkSql, conn);
                    checkCmd.Parameters.AddWithValue("@CompanyId", companyID);
                    checkCmd.Parameters.AddWithValue("@Strand", strandType);
                    // The count runs on the same open connection and picks the statement below. A
                    // count above one still takes the update path, which then changes every
                    // matching row.
                    int count = Convert.ToInt32(checkCmd.ExecuteScalar());

                    string sql;
                    if (count > 0)
                    {
                        // Row exists → UPDATE
                        sql = "UPDATE price SET Rate = @Rate, Active = @Active WHERE CompanyID = @CompanyID AND StrandType = @StrandType";
                    }
                    else
                    {
                        // Row doesn’t exist → INSERT
                        sql = "INSERT INTO price (Rate, Strandtype, CompanyID, Active) VALUES (@Rate, @StrandType, @CompanyID, @Active)";
                    }

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@CompanyID", companyID);
                    cmd.Parameters.AddWithValue("@StrandType", strandType);
                    cmd.Parameters.AddWithValue("@Rate", rate);
                    cmd.Parameters.AddWithValue("@Active", active);

                    // The affected-row count is not read, so true means only that no exception
                    // occurred. Any exception prints its message and returns false instead of
                    // propagating.
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }
            }
        }


    }
}
