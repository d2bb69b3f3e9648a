/*
 * Reads and writes employee accounts in a MySQL database, and keeps each account's salt in a
 * separate employeesalt table keyed by EmployeeID. Every public method opens its own short-lived
 * connection from the connection string held by the instance and runs parameterised SQL. On any
 * exception a method writes the message to the console and returns a default (false, an empty
 * string, an empty table, null or ViewRecords) instead of throwing. Creating an employee inserts
 * the employee row first, copies the generated EmployeeID onto the object, and only then writes
 * the salt, because the salt row needs that ID. Editing and loading an employee reach the salt
 * through further calls, each on its own connection with no shared transaction.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using IxveNor.Classes;
using Microsoft.Extensions.Configuration;

namespace IxveNor.DB
{
    public class EmployeesDB
    {
        /// <summary>
        /// Kept only so the constructor can read the connection string; no method uses it
        /// afterwards.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly string _connectionString;

        public EmployeesDB(IConfiguration configuration)
        {
            _configuration = configuration;
            // The connection string is read once here, so a changed "ZalrevioLive" setting only
            // takes effect for instances created afterwards.
            _connectionString = _configuration.GetConnectionString("ZalrevioLive");
        }

        /// <summary>
        /// Looks up the salt by user name through a join. It returns an empty string when the user
        /// name is unknown, when the employee has no salt row, or when the query fails, so callers
        /// cannot tell these cases apart.
        /// </summary>
        public string GetSaltByUserName(string Username)
        {
            string result = "";
            // The connection is disposed when the block ends, including on the early return from
            // inside the try.
            using (MySqlConnection conn = new MySqlConnection(_connectionString)) 
            {
                DataTable returnValue = new DataTable();
                try
                {
                    
                    // The inner join yields no row for an employee without a salt row or for a
                    // salt row whose EmployeeID has no employee.
                    string sql = " SELECT Saltvalue " +
                          " FROM  employeesalt  L  Inner join employee A on A.EmployeeID  = L.EmployeeID   " +
                          " where A.UserName  = @UserName ";

                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@UserName", Username);
                    MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                    da.Fill(returnValue);

                    // When several rows match, for example duplicate user names or duplicate salt
                    // rows, only the first row's value is returned.
                    if (returnValue.Rows.Count > 0)
                    {
                        return returnValue.Rows[0].ItemArray[0].ToString();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return result;
        }
        /// <summary>
        /// Succeeds only when a row has this exact user name, this exact stored Password value and
        /// Active = 1, so an inactive account reports false just like a wrong password or a query
        /// failure. The password is compared as stored, so Emp.Password must already be in the same
        /// form as the column.
        /// </summary>
        public bool CheckEmployee(Employees Emp)
        {
            bool ans = false;
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "SELECT COUNT(*) FROM employee WHERE UserName = @UserName AND Password = @Password and Active=1";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@UserName", Emp.UserName);
                    cmd.Parameters.AddWithValue("@Password", Emp.Password);

                    conn.Open();
                    // COUNT(*) always yields one row, so the scalar is a number here; any count
                    // above zero counts as a match, including duplicates.
                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                    if (count > 0)
                    {
                        ans = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return ans;
        }

        /// <summary>
        /// Inserts the employee as active, sets Emp.EmployeeID to the generated key and then writes
        /// Emp.Salt for that key; returns true only when the salt insert also succeeded.
        /// </summary>
        public bool AddEmployee(Employees Emp)
        {
            bool ans = false;
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // LAST_INSERT_ID() is tracked per connection, which is why it runs in the same
                    // command as the INSERT; the INSERT produces no result set, so ExecuteScalar
                    // returns the new ID from the SELECT.
                    string sql = "INSERT INTO employee(FirstName, LastName, UserName, Password, Active, Role) " +
                                 "VALUES (@FirstName, @LastName, @UserName, @Password, 1, @Role); SELECT LAST_INSERT_ID();";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@FirstName", Emp.FirstName);
                    cmd.Parameters.AddWithValue("@LastName", Emp.LastName);
                    cmd.Parameters.AddWithValue("@UserName", Emp.UserName);
                    cmd.Parameters.AddWithValue("@Password", Emp.Password);
                    cmd.Parameters.AddWithValue("@Role", Emp.Role);

                    conn.Open();
                    var insertedId = cmd.ExecuteScalar();
                    // If no ID comes back, Emp.EmployeeID keeps whatever the caller set, and the
                    // salt row is written under that value.
                    if (insertedId != null)
                    {
                        Emp.EmployeeID = Convert.ToInt32(insertedId);
                    }
                    // The salt is written on its own connection with no shared transaction. If
                    // this insert fails the method returns false, though the employee row stays.
                    ans = InsertIntoSalt(Emp);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return ans;
        }

        /// <summary>
        /// Overwrites every column of the row matching Emp.EmployeeID, including Password and
        /// Active, so callers must pass the full record and not only the changed fields. The result
        /// is true once the UPDATE runs without an exception, whether or not any row matched.
        /// </summary>
        public bool EditEmployee(Employees Emp)
        {
            bool ans = false;
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Update employee set FirstName = @FirstName, LastName = @LastName, UserName = @UserName, " +
                                 "Password = @Password, Active = @Active, Role = @Role where EmployeeID = @EmployeeID";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@FirstName", Emp.FirstName);
                    cmd.Parameters.AddWithValue("@LastName", Emp.LastName);
                    cmd.Parameters.AddWithValue("@UserName", Emp.UserName);
                    cmd.Parameters.AddWithValue("@Password", Emp.Password);
                    cmd.Parameters.AddWithValue("@Role", Emp.Role);
                    cmd.Parameters.AddWithValue("@EmployeeID", Emp.EmployeeID);
                    cmd.Parameters.AddWithValue("@Active", Emp.Active ? 1 : 0);

                    conn.Open();
                    cmd.ExecuteNonQuery();

                    // A null or empty Salt leaves the stored salt untouched. Otherwise a failed
                    // salt write makes the method return false, although the employee row has
                    // already been updated.
                    if (!string.IsNullOrEmpty(Emp.Salt))
                    {
                        if (!UpdateSalt(Emp)) return false;
                    }
                    ans = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return ans;
        }

        /// <summary>
        /// Acts as an upsert. When no row matched the EmployeeID, a new salt row is inserted
        /// instead. Returns whether the salt was written.
        /// </summary>
        private bool UpdateSalt(Employees Emp)
        {
            // Opens its own connection, and the fallback insert opens a second one while this one
            // is still open.
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Update employeesalt set SaltValue = @SaltValue where EmployeeID = @EmployeeID";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@SaltValue", Emp.Salt);
                    cmd.Parameters.AddWithValue("@EmployeeID", Emp.EmployeeID);

                    conn.Open();
                    int rowsAffected = cmd.ExecuteNonQuery();

                    // For example, an employee with no employeesalt row matches nothing here, so
                    // the salt is inserted for its EmployeeID instead.
                    if (rowsAffected == 0)
                    {
                        return InsertIntoSalt(Emp);
                    }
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
        /// Leaves out the Password column. On failure the empty table is returned, which looks the
        /// same as having no employees.
        /// </summary>
        public DataTable GetAllEmployees()
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Select EmployeeID, FirstName, LastName, UserName, Active, Role from employee";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    // The connection is opened before Fill, so the adapter leaves it open and the
                    // using block closes it.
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
        /// Returns null when no row has this ID or when the query or the mapping throws. Otherwise
        /// it returns the employee with its salt, which is an empty string when there is no salt
        /// row.
        /// </summary>
        public Employees GetEmployeeByID(int employeeID)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Select * from employee where EmployeeID = @EmployeeID";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@EmployeeID", employeeID);

                    conn.Open();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Role is read as text and parsed: Enum.TryParse accepts a member name
                            // or a number, so a stored 2 becomes (RoleType)2, and unparsable text
                            // falls back to ViewRecords. Active goes through Convert.ToBoolean, so
                            // any non-zero number reads as true.
                            var employee = new Employees
                            {
                                EmployeeID = Convert.ToInt32(reader["EmployeeID"]),
                                FirstName = reader["FirstName"].ToString(),
                                LastName = reader["LastName"].ToString(),
                                UserName = reader["UserName"].ToString(),
                                Password = reader["Password"].ToString(),
                                Active = Convert.ToBoolean(reader["Active"]),
                                Role = Enum.TryParse(reader["Role"].ToString(), out RoleType roleType) ? roleType : RoleType.ViewRecords
                            };
                            // The reader is closed before the salt is loaded; GetEmployeeSalt
                            // fetches it on a connection of its own.
                            reader.Close();
                            employee.Salt = GetEmployeeSalt(employee.EmployeeID);
                            return employee;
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

        /// <summary>
        /// Returns whether the insert ran.
        /// </summary>
        private bool InsertIntoSalt(Employees Emp)
        {
            bool ans = false;
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    // No existing row is looked for here. UpdateSalt calls this only after its
                    // UPDATE matched nothing, and AddEmployee calls it for the freshly generated
                    // ID.
                    string sql = "Insert into employeesalt (SaltValue, EmployeeID) values(@Saltvalue, @EmployeeID)";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@EmployeeID", Emp.EmployeeID);
                    cmd.Parameters.AddWithValue("@Saltvalue", Emp.Salt);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    ans = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return ans;
        }

        /// <summary>
        /// True when any employee, active or not, has this user name. A query failure also returns
        /// false, the same answer as for a name that is free.
        /// </summary>
        public bool CheckEmployeeUserName(string userName)
        {
            bool ans = false;
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Select COUNT(*) from employee where UserName = @UserName";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@UserName", userName);

                    conn.Open();
                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                    if (count > 0)
                    {
                        ans = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return ans;
        }

        /// <summary>
        /// The role of the account with this user name; ViewRecords when there is none or the
        /// query fails.
        /// </summary>
        public RoleType GetEmployeeRole(string userName)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Select Role from employee where UserName = @UserName";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@UserName", userName);

                    conn.Open();
                    // ExecuteScalar returns null when no row matches, and with duplicate names the
                    // first row's role is used. A NULL Role arrives as DBNull, which
                    // Convert.ToInt32 rejects by throwing, so that case also ends in the
                    // ViewRecords default.
                    object res = cmd.ExecuteScalar();
                    if (res != null)
                        return (RoleType)Convert.ToInt32(res);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return RoleType.ViewRecords;
        }

        /// <summary>
        /// Looks up the salt by EmployeeID directly, unlike GetSaltByUserName; GetEmployeeByID uses
        /// it to fill Employees.Salt.
        /// </summary>
        public string GetEmployeeSalt(int employeeID)
        {
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                try
                {
                    string sql = "Select SaltValue from employeesalt where EmployeeID = @EmployeeID";

                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@EmployeeID", employeeID);

                    conn.Open();
                    // Null means no row. A NULL SaltValue arrives as DBNull, whose ToString gives
                    // an empty string, so both cases return "".
                    var result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        return result.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return "";
        }
    }
}
