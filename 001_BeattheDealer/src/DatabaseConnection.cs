using System.Configuration;
using MySql.Data.MySqlClient;

namespace BeattheDealer
{
    // Opens the same database as MainWindow, from the App.config entry "BeattheDealerDb".
    public class DatabaseConnection
    {
        public MySqlConnection Connection { get; private set; }

        public void OpenConnection()
        {
            Connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["BeattheDealerDb"].ConnectionString);
            Connection.Open();
        }

        public void CloseConnection()
        {
            Connection?.Close();
        }
    }
}
