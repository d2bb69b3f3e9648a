/*
 * Stores and reads people in a MySQL Person table, mapping between the Person object, with its
 * nested Address, and the flat table columns. Each method opens its own connection from the
 * connection string read at construction and runs one parameterised statement. On any exception a
 * method writes the message to the console and returns false, an empty table or null. Writes turn
 * a DateOfBirth of DateTime.MinValue into a NULL DOB, and reads turn NULL back into MinValue, so
 * an unknown birth date survives a save and load. The Suffix property maps to the column spelled
 * Sufix in each statement that names it.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using IxveNor.Classes;
using Microsoft.Extensions.Configuration;

namespace IxveNor.DB
{
    public class MemberPersonDB
    {
        /// <summary>
        /// Kept only so the constructor can read the connection string; no method uses it
        /// afterwards.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly string _connectionString;

        public MemberPersonDB(IConfiguration configuration)
        {
            _configuration = configuration;
            _connectionString = _configuration.GetConnectionString("ZalrevioLive");
        }

        /// <summary>
        /// Inserts the person as active and, on success, sets Per.PersonId to the generated key and
        /// returns true.
        /// </summary>
        public bool AddPerson(Person Per)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = @"INSERT INTO Person(FirstName, LastName, MiddleName, Prefix, Sufix, Email, Telephone, 
                                     AddressLine1, AddressLine2, AddressLine3, City, Postcode, Specialisms, Active, DOB) 
                                     VALUES (@FirstName, @LastName, @MiddleName, @Prefix, @Sufix, @Email, @Telephone, 
                                     @AddressLine1, @AddressLine2, @AddressLine3, @City, @Postcode, @Specialisms, 1, @DOB);
                                     SELECT LAST_INSERT_ID();";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    // Null text fields and a null Address are stored as empty strings rather than
                    // NULL, so Per.Address may be null here.
                    cmd.Parameters.AddWithValue("@FirstName", Per.FirstName ?? "");
                    cmd.Parameters.AddWithValue("@LastName", Per.LastName ?? "");
                    cmd.Parameters.AddWithValue("@MiddleName", Per.MiddleName ?? "");
                    cmd.Parameters.AddWithValue("@Prefix", Per.Prefix ?? "");
                    cmd.Parameters.AddWithValue("@Sufix", Per.Suffix ?? "");
                    cmd.Parameters.AddWithValue("@Email", Per.Email ?? "");
                    cmd.Parameters.AddWithValue("@Telephone", Per.Telephone ?? "");
                    cmd.Parameters.AddWithValue("@AddressLine1", Per.Address?.AddressLine1 ?? "");
                    cmd.Parameters.AddWithValue("@AddressLine2", Per.Address?.AddressLine2 ?? "");
                    cmd.Parameters.AddWithValue("@AddressLine3", Per.Address?.AddressLine3 ?? "");
                    cmd.Parameters.AddWithValue("@City", Per.Address?.City ?? "");
                    cmd.Parameters.AddWithValue("@Postcode", Per.Address?.Postcode ?? "");
                    cmd.Parameters.AddWithValue("@Specialisms", Per.Specialisms ?? "");
                    // DateTime.MinValue marks an unknown birth date and is sent as NULL; any other
                    // value is stored as given.
                    cmd.Parameters.AddWithValue("@DOB", Per.DateOfBirth == DateTime.MinValue ? (object)DBNull.Value : Per.DateOfBirth);

                    conn.Open();
                    // LAST_INSERT_ID() belongs to this connection and runs in the same command, so
                    // the scalar is the new PersonID.
                    var result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        Per.PersonId = Convert.ToInt32(result);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites every column of the row with Per.PersonId, including Active, so a partly
        /// filled Person blanks the rest. Returns true once the UPDATE runs without an exception,
        /// whether or not any row matched.
        /// </summary>
        public bool EditPerson(Person Per)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = @"UPDATE Person SET FirstName = @FirstName, LastName = @LastName, MiddleName = @MiddleName, 
                                     Prefix = @Prefix, Sufix = @Sufix, Email = @Email, Telephone = @Telephone, 
                                     AddressLine1 = @AddressLine1, AddressLine2 = @AddressLine2, AddressLine3 = @AddressLine3, 
                                     City = @City, Postcode = @Postcode, Specialisms = @Specialisms, DOB = @DOB, Active = @Active 
                                     WHERE PersonID = @PersonID";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@FirstName", Per.FirstName ?? "");
                    cmd.Parameters.AddWithValue("@LastName", Per.LastName ?? "");
                    cmd.Parameters.AddWithValue("@MiddleName", Per.MiddleName ?? "");
                    cmd.Parameters.AddWithValue("@Prefix", Per.Prefix ?? "");
                    cmd.Parameters.AddWithValue("@Sufix", Per.Suffix ?? "");
                    cmd.Parameters.AddWithValue("@Email", Per.Email ?? "");
                    cmd.Parameters.AddWithValue("@Telephone", Per.Telephone ?? "");
                    // Unlike AddPerson, missing address parts are written as NULL, not as empty
                    // strings, so a null Address sets all five address columns to NULL.
                    cmd.Parameters.AddWithValue("@AddressLine1", Per.Address?.AddressLine1 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@AddressLine2", Per.Address?.AddressLine2 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@AddressLine3", Per.Address?.AddressLine3 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@City", Per.Address?.City ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Postcode", Per.Address?.Postcode ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Specialisms", Per.Specialisms ?? "");
                    cmd.Parameters.AddWithValue("@DOB", Per.DateOfBirth == DateTime.MinValue ? (object)DBNull.Value : Per.DateOfBirth);
                    cmd.Parameters.AddWithValue("@Active", Per.Active ? 1 : 0);
                    cmd.Parameters.AddWithValue("@PersonID", Per.PersonId);

                    conn.Open();
                    cmd.ExecuteNonQuery();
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
        /// Matches substrings of both names at once. Passing "an" and "" finds every person, active
        /// or not, whose first name contains "an" and whose last name is not NULL. A null argument
        /// concatenates as an empty string and matches the same way, and % or _ in the input act as
        /// LIKE wildcards.
        /// </summary>
        public DataTable SearchPerson(string firstName, string lastName)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = @"SELECT * FROM Person WHERE FirstName LIKE @FirstName AND LastName LIKE @LastName";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@FirstName", "%" + firstName + "%");
                    cmd.Parameters.AddWithValue("@LastName", "%" + lastName + "%");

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
        /// Returns null when no row has this ID or when the query or the mapping throws.
        /// </summary>
        public Person GetPersonByID(int personId)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = @"SELECT * FROM Person WHERE PersonID = @PersonID";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@PersonID", personId);

                    conn.Open();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // NULL text columns arrive as DBNull, whose ToString gives an empty
                            // string, so every string property and the Address object are non-null
                            // here. A NULL DOB becomes DateTime.MinValue, matching how AddPerson
                            // and EditPerson write it, and any non-zero Active reads as true.
                            var person = new Person
                            {
                                PersonId = Convert.ToInt32(reader["PersonID"]),
                                FirstName = reader["FirstName"].ToString(),
                                LastName = reader["LastName"].ToString(),
                                MiddleName = reader["MiddleName"].ToString(),
                                Prefix = reader["Prefix"].ToString(),
                                Suffix = reader["Sufix"].ToString(),
                                Email = reader["Email"].ToString(),
                                Telephone = reader["Telephone"].ToString(),
                                Address = new Address
                                {
                                    AddressLine1 = reader["AddressLine1"].ToString(),
                                    AddressLine2 = reader["AddressLine2"].ToString(),
                                    AddressLine3 = reader["AddressLine3"].ToString(),
                                    City = reader["City"].ToString(),
                                    Postcode = reader["Postcode"].ToString()
                                },
                                Specialisms = reader["Specialisms"].ToString(),
                                DateOfBirth = reader["DOB"] != DBNull.Value ? Convert.ToDateTime(reader["DOB"]) : DateTime.MinValue,
                                Active = Convert.ToBoolean(reader["Active"])
                            };
                            return person;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return null;
        }
    }
}
