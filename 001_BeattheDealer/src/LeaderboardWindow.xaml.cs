/*
 * Shows the five players with the highest amount_with_house in a window whose rows are fixed,
 * named labels. The constructor runs the load right after InitializeComponent, so the window is
 * filled before the constructor returns. LoadLeaderboardData opens a DatabaseConnection and runs
 * one query. It writes each returned row into the label row for its rank, with the amount shown as
 * a percentage rounded to one decimal place. Any failure is written to debug output and shown in a
 * message box, and the connection is closed whether or not the load succeeded.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace BeattheDealer
{
    public partial class LeaderboardWindow : Window
    {
        public LeaderboardWindow()
        {
            InitializeComponent();
            // This must come after InitializeComponent, because the label fields it writes to are
            // null until the XAML has been loaded.
            LoadLeaderboardData();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LoadLeaderboardData()
        {
            // Create database connection
            DatabaseConnection db = new DatabaseConnection();
            try
            {
                Debug.WriteLine("=== LEADERBOARD DEBUG START ===");

                db.OpenConnection();
                Debug.WriteLine("Database connection opened");

                // Query to get top scores ordered by amount_with_house descending
                string query = @"SELECT id, username, amount_with_house, beats_total 
                                FROM players 
                                ORDER BY amount_with_house DESC 
                                LIMIT 5";

                Debug.WriteLine($"Executing query: {query}");

                MySqlCommand cmd = new MySqlCommand(query, db.Connection);
                // The reader uses db.Connection, so it has to be read before the finally block
                // closes that connection.
                MySqlDataReader reader = cmd.ExecuteReader();

                // This is the 1-based rank of the current row, and once the loop ends it is also
                // the number of rows read; any rank above that count keeps its label content from
                // the XAML.
                int recordCount = 0;

                // Read the data and populate labels
                while (reader.Read())
                {
                    recordCount++;

                    // The columns are read by name. A NULL in any of them makes its getter throw,
                    // which jumps to the catch and leaves the rows already filled on screen.
                    int id = reader.GetInt32("id");
                    string username = reader.GetString("username");
                    decimal amount = reader.GetDecimal("amount_with_house");
                    int beatsTotal = reader.GetInt32("beats_total");

                    Debug.WriteLine($"Record {recordCount}: ID={id}, Username='{username}', Amount={amount}, Beats={beatsTotal}");
                    Debug.WriteLine($"Record {recordCount}: Raw Amount String={amount.ToString()}");
                    Debug.WriteLine($"Record {recordCount}: Rounded Amount String={Math.Round(amount, 1).ToString()}");

                    // Math.Round on a decimal rounds halves to even by default, so 12.25 gives
                    // "12.2%" and 12.35 gives "12.4%". ToString uses the current culture, so the
                    // decimal separator can be a comma.
                    string formattedAmount = Math.Round(amount, 1).ToString() + "%";
                    Debug.WriteLine($"Record {recordCount}: Formatted Amount='{formattedAmount}'");

                    // Each record fills the row of labels matching its rank
                    if (recordCount == 1)
                    {
                        UserLabel1.Content = username;
                        ScoreLabel1.Content = formattedAmount;
                        BeatsLabel1.Content = beatsTotal.ToString();
                        Debug.WriteLine($"Record {recordCount}: Set in row 1 labels");
                    }
                    else if (recordCount == 2)
                    {
                        UserLabel2.Content = username;
                        ScoreLabel2.Content = formattedAmount;
                        BeatsLabel2.Content = beatsTotal.ToString();
                        Debug.WriteLine($"Record {recordCount}: Set in row 2 labels");
                    }
                    else if (recordCount == 3)
                    {
                        UserLabel3.Content = username;
                        ScoreLabel3.Content = formattedAmount;
                        BeatsLabel3.Content = beatsTotal.ToString();
                        Debug.WriteLine($"Record {recordCount}: Set in row 3 labels");
                    }
                    else if (recordCount == 4)
                    {
                        UserLabel4.Content = username;
                        ScoreLabel4.Content = formattedAmount;
                        BeatsLabel4.Content = beatsTotal.ToString();
                        Debug.WriteLine($"Record {recordCount}: Set in row 4 labels");
                    }
                    else if (recordCount == 5)
                    {
                        UserLabel5.Content = username;
                        ScoreLabel5.Content = formattedAmount;
                        BeatsLabel5.Content = beatsTotal.ToString();
                        Debug.WriteLine($"Record {recordCount}: Set in row 5 labels");
                    }

                    // The query already asks for at most five rows; this break also stops the loop
                    // after the fifth row whatever the reader returns.
                    if (recordCount >= 5) break; // Ensure we only process 5 records
                }

                Debug.WriteLine($"Total records processed: {recordCount}");

                // On an exception this call is skipped; the finally below closes the connection
                // either way, and the reader with it.
                reader.Close();
                Debug.WriteLine("Database connection closed");
                Debug.WriteLine("=== LEADERBOARD DEBUG END ===");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"ERROR in LoadLeaderboardData: {ex.Message}");
                Debug.WriteLine($"Stack trace: {ex.StackTrace}");

                // The message box blocks until it is dismissed, and any rows filled before the
                // error stay visible.
                MessageBox.Show($"Error loading leaderboard data: {ex.Message}", "Database Error",
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // This runs after success and after the catch, so the connection is released on
                // both paths.
                db.CloseConnection();
            }
        }
    }
}
