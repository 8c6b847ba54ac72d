/*
 * Runs a single-zero roulette game for a logged-in user whose balance is stored in a MySQL users
 * table. Login_Click checks the password against a BCrypt hash, copies the balance into
 * hiveCoinBalance, and can keep the credentials in user settings under DPAPI. Bets build up in
 * currentBets, keyed by the Tag of the clicked bet button. StartWheelSpin deducts the stake,
 * writes the balance, then lets SpinTimer_Tick step a gold highlight around wheelNumbers until it
 * stops on a position chosen up front. ShowWinningNumber records the result, and two seconds later
 * CalculatePayouts credits winnings, writes the balance again and clears the bets, while
 * isSpinning blocks betting and logout throughout.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using MySql.Data.MySqlClient;
using System.Net.NetworkInformation;
using BCrypt.Net;
using System.Collections.ObjectModel;
using Roulette.Properties;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace FinalRoulette
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Drives the spin animation; its Interval is rewritten on every tick so the steps slow
        /// down as the spin goes on.
        /// </summary>
        private DispatcherTimer spinTimer;
        /// <summary>
        /// Minimum number of ticks before the wheel may stop; stopping also needs the highlight on
        /// winningPosition, so the real tick count is larger (see SpinTimer_Tick).
        /// </summary>
        private const int TotalSpinIterations = 30;
        /// <summary>
        /// Tick interval in milliseconds at the start of a spin, the low end of the eased range.
        /// </summary>
        private const int InitialSpinInterval = 30;
        /// <summary>
        /// Interval the easing reaches at iteration 30; later ticks go beyond it.
        /// </summary>
        private const int FinalSpinInterval = 100;
        /// <summary>
        /// Cap shared by the number history and the bet history; once it is exceeded the oldest
        /// entry is dropped.
        /// </summary>
        private const int MaxHistoryItems = 50;

        /// <summary>
        /// Set only by a successful login and cleared on logout; UpdateUserBalanceInDB does nothing
        /// while it is null.
        /// </summary>
        private User _currentUser;

        public class User
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public double HiveCoinBalance { get; set; }
        }

        /// <summary>
        /// In-memory balance shown in the UI and written back to the database; stakes are summed as
        /// decimal and cast to double when compared with it.
        /// </summary>
        private double hiveCoinBalance = 0;
        /// <summary>
        /// Stake added per click on a bet; chip buttons set it from their Tag and the custom box
        /// accepts values above 0 up to 10000.
        /// </summary>
        private decimal currentChipValue = 1.00m;
        /// <summary>
        /// Stake per bet key, where the key is the clicked button's Tag, a number such as "17" or a
        /// name such as "red"; repeated clicks on one key add up.
        /// </summary>
        private Dictionary<string, decimal> currentBets = new Dictionary<string, decimal>();
        /// <summary>
        /// Null until the first spin finishes; CalculatePayouts returns early while it is null.
        /// </summary>
        private int? lastNumber = null;
        /// <summary>
        /// True from the moment the stake is deducted until two seconds after the wheel stops.
        /// </summary>
        private volatile bool isSpinning = false;
        private Random random = new Random();
        private MySqlConnection _conn;

        /// <summary>
        /// Numbers in wheel order; spin positions index this array and wrap modulo its 37 entries.
        /// </summary>
        private readonly int[] wheelNumbers = {
            0, 32, 15, 19, 4, 21, 2, 25, 17, 34, 6, 27, 13, 36, 11, 30, 8, 23, 10, 5,
            24, 16, 33, 1, 20, 14, 31, 9, 22, 18, 29, 7, 28, 12, 35, 3, 26
        };

        /// <summary>
        /// Colour lookup for 1 to 36; any non-zero number not in this set counts as black.
        /// </summary>
        private readonly HashSet<int> redNumbers = new HashSet<int>
        {
            1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36
        };

        /// <summary>
        /// Spin results, oldest first, capped at MaxHistoryItems; UpdateUI shows only the newest
        /// ten.
        /// </summary>
        private List<HistoryItem> history = new List<HistoryItem>();
        /// <summary>
        /// Index into wheelNumbers of the currently highlighted button during a spin.
        /// </summary>
        private int currentSpinPosition = 0;
        /// <summary>
        /// Index into wheelNumbers of the result, fixed in StartWheelSpin before the timer starts.
        /// </summary>
        private int winningPosition = 0;
        /// <summary>
        /// Ticks done in the current spin, reset to zero when a spin starts.
        /// </summary>
        private int spinIteration = 0;

        /// <summary>
        /// One entry of the results strip: the number with the fill and border brushes for its
        /// colour.
        /// </summary>
        public class HistoryItem
        {
            public int Number { get; set; }
            public Brush ColorBrush { get; set; }
            public Brush BorderBrush { get; set; }
        }

        /// <summary>
        /// Bound to BetHistoryListView in the constructor; CalculatePayouts inserts newest entries
        /// at index 0.
        /// </summary>
        private ObservableCollection<BetHistoryItem> betHistory = new ObservableCollection<BetHistoryItem>();
        private bool isLoggedIn = false;

        /// <summary>
        /// One settled spin: every key bet on, the total stake, and the net profit, with Payout
        /// null on a loss.
        /// </summary>
        public class BetHistoryItem
        {
            public DateTime Time { get; set; }
            public string BetType { get; set; }
            public decimal Amount { get; set; }
            public decimal? Payout { get; set; }
            public bool IsWin { get; set; }

            public Brush TextColor => IsWin ? Brushes.LimeGreen : Brushes.OrangeRed;
            public string ResultText => IsWin ? "WIN" : "LOSE";
        }

        /// <summary>
        /// Each player is opened once in InitializeSounds and rewound to zero before every play, so
        /// a repeat starts from the beginning.
        /// </summary>
        private System.Windows.Media.MediaPlayer spinSound = new System.Windows.Media.MediaPlayer();
        private System.Windows.Media.MediaPlayer winSound = new System.Windows.Media.MediaPlayer();
        private System.Windows.Media.MediaPlayer chipSound = new System.Windows.Media.MediaPlayer();

        /// <summary>
        /// Sets up the timer and sounds, fills the login form, then opens the database connection;
        /// ConnectDatabase may show an error and shut the application down if all its attempts
        /// fail.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitializeSpinTimer();
            InitializeSounds();
            LoadSavedCredentials();
            ConnectDatabase();
            // The list view shows the live collection, so later Insert and RemoveAt calls update
            // it without resetting ItemsSource.
            BetHistoryListView.ItemsSource = betHistory;
        }

        /// <summary>
        /// Only creates the timer; the 50 ms interval set here is replaced by InitialSpinInterval
        /// when StartWheelSpin starts it.
        /// </summary>
        private void InitializeSpinTimer()
        {
            spinTimer = new DispatcherTimer();
            spinTimer.Interval = TimeSpan.FromMilliseconds(50);
            spinTimer.Tick += SpinTimer_Tick;
        }

        /// <summary>
        /// Paths are relative; any exception while opening the files is swallowed so the window
        /// still loads.
        /// </summary>
        private void InitializeSounds()
        {
            try
            {
                spinSound.Open(new Uri("sounds/spin.wav", UriKind.Relative));
                winSound.Open(new Uri("sounds/win.wav", UriKind.Relative));
                chipSound.Open(new Uri("sounds/chip.wav", UriKind.Relative));
            }
            catch
            {
                // If sound files are missing, continue without sound
            }
        }

        /// <summary>
        /// A saved username is what marks Remember me as on; the saved password goes through
        /// UnprotectSetting before it fills the box.
        /// </summary>
        private void LoadSavedCredentials()
        {
            if (!string.IsNullOrEmpty(Roulette.Properties.Settings.Default.SavedUsername))
            {
                LoginUsernameBox.Text = Roulette.Properties.Settings.Default.SavedUsername;
                LoginPasswordBox.Password = UnprotectSetting(Roulette.Properties.Settings.Default.SavedPassword);
                RememberMeToggle.IsChecked = true;
            }
        }

        /// <summary>
        /// Encrypts with Windows DPAPI in CurrentUser scope, so only the same Windows account can
        /// decrypt it, then Base64-encodes the bytes to fit a settings string; null is treated as
        /// empty.
        /// </summary>
        private static string ProtectSetting(string value)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses ProtectSetting; null or empty input comes back as is, and text that is not
        /// Base64 or will not decrypt for this user is also returned unchanged instead of throwing.
        /// </summary>
        private static string UnprotectSetting(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return value;
            }
        }

        /// <summary>
        /// Replaces _conn with a new open connection built from the RouletteDb connection string,
        /// trying up to three times. After the third failure it shows the error and asks the
        /// application to shut down.
        /// </summary>
        private void ConnectDatabase()
        {
            int retries = 3;
            _conn?.Dispose();
            while (retries > 0)
            {
                try
                {
                    string connectionString = ConfigurationManager.ConnectionStrings["RouletteDb"].ConnectionString;
                    _conn = new MySqlConnection(connectionString);
                    _conn.Open();
                    break;
                }
                catch (Exception ex)
                {
                    retries--;
                    if (retries == 0)
                    {
                        MessageBox.Show($"Failed to connect to database after multiple attempts: {ex.Message}", "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        Application.Current.Shutdown();
                    }
                    // Blocks the calling thread, which is the UI thread here, for one second
                    // between attempts, so the window does not respond during the wait.
                    System.Threading.Tasks.Task.Delay(1000).Wait();
                }
            }
        }

        /// <summary>
        /// The literal text "Username" acts as a greyed placeholder for an empty box; focusing the
        /// box removes it and switches to white text.
        /// </summary>
        private void UsernameBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (LoginUsernameBox.Text == "Username")
            {
                LoginUsernameBox.Text = "";
                LoginUsernameBox.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// Puts the grey placeholder back when the box is left empty or whitespace only.
        /// </summary>
        private void UsernameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LoginUsernameBox.Text))
            {
                LoginUsernameBox.Text = "Username";
                LoginUsernameBox.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));
            }
        }

        /// <summary>
        /// Checks the input, authenticates, switches from the login panel to the game panel and
        /// then stores or clears saved credentials. Any exception, including a database error, is
        /// shown in a message box; one raised after the panel switch leaves the game panel visible.
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            string username = LoginUsernameBox.Text.Trim();
            string password = LoginPasswordBox.Password;

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Please enter both username and password", "Login Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                User user = AuthenticateUser(username, password);
                if (user == null)
                {
                    MessageBox.Show("Invalid username or password", "Login Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                _currentUser = user;
                // The balance is copied here; from now on hiveCoinBalance is the value the game
                // changes and writes back, while user.HiveCoinBalance keeps the login-time figure.
                hiveCoinBalance = user.HiveCoinBalance;
                
                // Update UI first
                isLoggedIn = true;
                UsernameText.Text = user.Name;
                UpdateBalanceDisplay();
                GamePanel.Visibility = Visibility.Visible;
                LoginPanel.Visibility = Visibility.Collapsed;

                // Then handle settings
                if (RememberMeToggle.IsChecked == true)
                {
                    Roulette.Properties.Settings.Default.SavedUsername = username;
                    Roulette.Properties.Settings.Default.SavedPassword = ProtectSetting(password);
                }
                else
                {
                    Roulette.Properties.Settings.Default.SavedUsername = "";
                    Roulette.Properties.Settings.Default.SavedPassword = "";
                }
                Roulette.Properties.Settings.Default.Save();

                // Update UI state
                UpdateUI();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Login error: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Looks the row up by username with a parameterised query and verifies the password
        /// against the stored BCrypt hash. It returns null for an unknown name or a wrong password,
        /// and lets other database errors reach Login_Click.
        /// </summary>
        private User AuthenticateUser(string username, string password)
        {
            using (MySqlCommand cmd = new MySqlCommand("SELECT id, username, password, balance FROM users WHERE username = @username", _conn))
            {
                cmd.Parameters.AddWithValue("@username", username);
                cmd.CommandTimeout = 5;
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    // An unknown username returns straight away, without the random delay below.
                    if (!reader.Read()) return null;

                    // The delay starts before the hash check and is waited on after it, so both
                    // the success and the wrong-password paths take at least a random 50 to 149
                    // ms; Next excludes its upper bound.
                    var randomDelay = System.Threading.Tasks.Task.Delay(random.Next(50, 150));

                    string storedHash = reader.GetString("password");
                    bool isValid = BCrypt.Net.BCrypt.Verify(password, storedHash);

                    if (!isValid)
                    {
                        randomDelay.Wait();
                        return null;
                    }

                    randomDelay.Wait();

                    // Reads from the same current row, so it has to happen before the reader is
                    // disposed at the end of the using block.
                    return new User
                    {
                        Id = reader.GetInt32("id"),
                        Name = reader.GetString("username"),
                        HiveCoinBalance = reader.GetDouble("balance")
                    };
                }
            }
        }

        /// <summary>
        /// Opens the registration page in the default browser through shell execute.
        /// </summary>
        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://portal.example/") { UseShellExecute = true });
        }

        /// <summary>
        /// Does nothing during a spin. Otherwise it resets the session state and clears the saved
        /// credentials whatever Remember me was set to; the balance is not written here because it
        /// was already saved after each deduction and payout.
        /// </summary>
        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (isSpinning) return;

            isLoggedIn = false;
            _currentUser = null;
            hiveCoinBalance = 0;
            currentBets.Clear();
            BetCanvas.Children.Clear();
            
            GamePanel.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Visible;

            Roulette.Properties.Settings.Default.SavedUsername = "";
            Roulette.Properties.Settings.Default.SavedPassword = "";
            Roulette.Properties.Settings.Default.Save();

            LoginUsernameBox.Text = "";
            LoginPasswordBox.Password = "";
            RememberMeToggle.IsChecked = false;
        }

        /// <summary>
        /// Opens the account page in the default browser through shell execute.
        /// </summary>
        private void GetMoreCoins_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://portal.example/account.php") { UseShellExecute = true });
        }

        /// <summary>
        /// N2 adds group separators and two decimals, so 1234.5 shows as "1,234.50" under a culture
        /// that uses commas.
        /// </summary>
        private void UpdateBalanceDisplay()
        {
            BalanceText.Text = $"Balance: {hiveCoinBalance:N2} HIVE";
        }

        /// <summary>
        /// Rebuilds every bet-related display from state; called after each change to bets, chip
        /// value or balance.
        /// </summary>
        private void UpdateUI()
        {
            UpdateBalanceDisplay();
            SelectedChipText.Text = "Selected: " + currentChipValue.ToString("0.00") + " HIVE";

            CurrentBetsList.Items.Clear();
            foreach (var bet in currentBets)
            {
                CurrentBetsList.Items.Add($"{bet.Key}: {bet.Value.ToString("0.00")} HIVE");
            }
            decimal totalBet = currentBets.Values.Sum();
            TotalBetText.Text = "Total: " + totalBet.ToString("0.00") + " HIVE";

            // Spinning needs at least one bet and enough balance; bets totalling 3.00 with a
            // balance of 2.50 leave the button disabled.
            SpinButton.IsEnabled = !isSpinning && currentBets.Count > 0 && hiveCoinBalance >= (double)totalBet;
            ClearBetsButton.IsEnabled = !isSpinning && currentBets.Count > 0;
            
            // Update history display
            HistoryItems.ItemsSource = history.TakeLast(10).Reverse().ToList();
        }

        /// <summary>
        /// Writes the whole in-memory balance over the user's row instead of adding a difference,
        /// reconnecting first if the connection is not open. On any failure it reconnects and tries
        /// once more; if that also fails it shows an error and keeps the in-memory balance.
        /// </summary>
        private void UpdateUserBalanceInDB()
        {
            if (_currentUser == null) return;

            try
            {
                if (_conn == null || _conn.State != System.Data.ConnectionState.Open)
                {
                    ConnectDatabase();
                }

                using (MySqlCommand cmd = new MySqlCommand("UPDATE users SET balance = @balance WHERE id = @id", _conn))
                {
                    cmd.Parameters.AddWithValue("@balance", hiveCoinBalance);
                    cmd.Parameters.AddWithValue("@id", _currentUser.Id);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    ConnectDatabase();
                    using (MySqlCommand cmd = new MySqlCommand("UPDATE users SET balance = @balance WHERE id = @id", _conn))
                    {
                        cmd.Parameters.AddWithValue("@balance", hiveCoinBalance);
                        cmd.Parameters.AddWithValue("@id", _currentUser.Id);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception innerEx)
                {
                    MessageBox.Show($"Failed to update balance: {innerEx.Message}", "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// One animation step: clear the old highlight, set the next interval, move one position
        /// and highlight it.
        /// </summary>
        private void SpinTimer_Tick(object sender, EventArgs e)
        {
            ClearHighlight(currentSpinPosition);

            double progress = spinIteration / (double)TotalSpinIterations;
            // Cubic ease-out: iteration 0 gives 30 ms and iteration 15 gives progress 0.5, eased
            // 0.875, so 91.25 ms. Past iteration 30 progress exceeds 1 and the cube of a negative
            // pushes eased above 1: iteration 51 gives 1 - 1.7 = -0.7, cubed -0.343, eased 1.343,
            // so about 124 ms.
            double easedProgress = 1 - Math.Pow(1 - progress, 3); 

            spinTimer.Interval = TimeSpan.FromMilliseconds(InitialSpinInterval + (FinalSpinInterval - InitialSpinInterval) * easedProgress);

            currentSpinPosition = (currentSpinPosition + 1) % wheelNumbers.Length;
            HighlightNumber(currentSpinPosition);

            spinIteration++;
            // Needs both the minimum tick count and the highlight on the winning position.
            // StartWheelSpin places the highlight 15 steps before it, so it first arrives at tick
            // 15, too early, and next at tick 52, which is where every spin ends.
            if (spinIteration >= TotalSpinIterations && currentSpinPosition == winningPosition)
            {
                spinTimer.Stop();
                ShowWinningNumber();
            }
        }

        /// <summary>
        /// Marks the button for the number at this wheel position gold with a glow; a number with
        /// no matching button is skipped.
        /// </summary>
        private void HighlightNumber(int position)
        {
            int number = wheelNumbers[position];

            Button btn = FindNumberButton(number);
            if (btn != null)
            {
                btn.Background = Brushes.Gold;
                btn.BorderBrush = Brushes.White;
                btn.Foreground = Brushes.Black;
                btn.Effect = new DropShadowEffect
                {
                    Color = Colors.Gold,
                    BlurRadius = 20,
                    ShadowDepth = 0,
                    Opacity = 0.8
                };
            }
        }

        /// <summary>
        /// Restores the button's normal look from window resources chosen by colour: green for 0,
        /// red for redNumbers, black otherwise.
        /// </summary>
        private void ClearHighlight(int position)
        {
            int number = wheelNumbers[position];
            Button btn = FindNumberButton(number);
            if (btn != null)
            {
                if (number == 0)
                {
                    btn.Background = (SolidColorBrush)FindResource("GreenNumberBackground");
                    btn.BorderBrush = (SolidColorBrush)FindResource("GreenNumberBorder");
                }
                else if (redNumbers.Contains(number))
                {
                    btn.Background = (SolidColorBrush)FindResource("RedNumberBackground");
                    btn.BorderBrush = (SolidColorBrush)FindResource("RedNumberBorder");
                }
                else
                {
                    btn.Background = (SolidColorBrush)FindResource("BlackNumberBackground");
                    btn.BorderBrush = (SolidColorBrush)FindResource("BlackNumberBorder");
                }

                btn.Foreground = Brushes.White;
                btn.Effect = null;
            }
        }

        /// <summary>
        /// Zero maps to ZeroButton and other numbers are found by XAML name, so 17 looks up Num17;
        /// the result is null if that name is not a Button.
        /// </summary>
        private Button FindNumberButton(int number)
        {
            if (number == 0)
                return ZeroButton;
            else
                return FindName($"Num{number}") as Button;
        }

        /// <summary>
        /// Ignored while spinning or with no bets. The stake is deducted and written to the
        /// database before the animation starts, and winnings are added back only later in
        /// CalculatePayouts.
        /// </summary>
        private void StartWheelSpin()
        {
            if (isSpinning || currentBets.Count <= 0) return;

            decimal totalBet = currentBets.Values.Sum();
            if ((double)totalBet > hiveCoinBalance)
            {
                MessageBox.Show("You don't have enough HIVE coins for these bets!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (_conn == null || _conn.State != System.Data.ConnectionState.Open)
            {
                ConnectDatabase();
            }

            hiveCoinBalance -= (double)totalBet;
            UpdateUserBalanceInDB();
            UpdateUI();

            SetUIEnabled(false);
            isSpinning = true;
            StatusText.Text = "Spinning...";
            
            // Play spin sound
            spinSound.Position = TimeSpan.Zero;
            spinSound.Play();

            // Next(0, 37) yields 0 to 36, one value per pocket, chosen before the animation; the
            // animation only plays out to it.
            int winningNumber = random.Next(0, 37);
            winningPosition = Array.IndexOf(wheelNumbers, winningNumber);
            if (winningPosition == -1) winningPosition = 0;

            // Starts 15 positions before the winner, wrapping around: winningPosition 3 gives (3 -
            // 15 + 37) % 37 = 25.
            currentSpinPosition = (winningPosition - 15 + wheelNumbers.Length) % wheelNumbers.Length;

            spinIteration = 0;

            spinTimer.Interval = TimeSpan.FromMilliseconds(InitialSpinInterval);
            spinTimer.Start();
        }

        /// <summary>
        /// Spin and Clear also need at least one bet to be enabled. The loop only reaches Buttons
        /// that are direct children of MainGrid; buttons nested inside other panels are not changed
        /// by it.
        /// </summary>
        private void SetUIEnabled(bool enabled)
        {
            SpinButton.IsEnabled = enabled && currentBets.Count > 0;
            ClearBetsButton.IsEnabled = enabled && currentBets.Count > 0;

            foreach (UIElement element in MainGrid.Children)
            {
                if (element is Button btn && btn != SpinButton && btn != ClearBetsButton)
                {
                    btn.IsEnabled = enabled;
                }
            }
        }

        /// <summary>
        /// Called once when the timer stops. It records and announces the result, and the bets stay
        /// in currentBets until the follow-up timer settles them.
        /// </summary>
        private void ShowWinningNumber()
        {
            lastNumber = wheelNumbers[winningPosition];

            HistoryItem item = new HistoryItem
            {
                Number = lastNumber.Value,
                ColorBrush = lastNumber == 0 ? Brushes.Green :
                             redNumbers.Contains(lastNumber.Value) ? Brushes.Red : Brushes.Black,
                BorderBrush = lastNumber == 0 ? Brushes.DarkGreen :
                              redNumbers.Contains(lastNumber.Value) ? Brushes.DarkRed : Brushes.DimGray
            };
            history.Add(item);
            // Keeps at most MaxHistoryItems results by dropping the oldest.
            if (history.Count > MaxHistoryItems) history.RemoveAt(0);

            StatusText.Text = $"Landed on: {lastNumber}";
            LastResultText.Text = $"Last number: {lastNumber}";

            winSound.Position = TimeSpan.Zero;
            winSound.Play();

            // One-shot timer: it stops itself in its first Tick, so the handler runs only once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                isSpinning = false;
                ClearHighlight(winningPosition);
                // Runs after isSpinning is cleared, so the UpdateUI inside sees the idle state;
                // SetUIEnabled then runs with currentBets already empty, which leaves Spin and
                // Clear disabled.
                CalculatePayouts();
                SetUIEnabled(true);
            };
            timer.Start();
        }

        /// <summary>
        /// Settles every bet against lastNumber, logs one history row for the whole spin, credits
        /// and saves the balance, then clears bets and chip visuals. The stake was already deducted
        /// at spin start, so the credit includes each winning stake back.
        /// </summary>
        private void CalculatePayouts()
        {
            if (lastNumber == null) return;
            int number = lastNumber.Value;
            decimal totalWinnings = 0;

            decimal totalBets = currentBets.Values.Sum();
            decimal totalWinAmount = 0;

            foreach (var bet in currentBets)
            {
                if (IsWinningBet(bet.Key, number))
                {
                    // Credit is stake times multiplier plus stake: 2 on "17" credits 2 * 35 + 2 =
                    // 72 with 70 profit; 5 on "red" credits 10 with 5 profit.
                    decimal winnings = bet.Value * GetPayoutMultiplier(bet.Key) + bet.Value;
                    totalWinnings += winnings;
                    totalWinAmount += winnings - bet.Value; // Only count the profit (winnings minus original bet)
                }
            }

            BetHistoryItem betItem = new BetHistoryItem
            {
                Time = DateTime.Now,
                BetType = string.Join(", ", currentBets.Keys),
                Amount = totalBets,
                Payout = totalWinAmount > 0 ? totalWinAmount : (decimal?)null,
                IsWin = totalWinAmount > 0
            };

            betHistory.Insert(0, betItem);
            if (betHistory.Count > MaxHistoryItems) betHistory.RemoveAt(betHistory.Count - 1);

            if (totalWinnings > 0)
            {
                hiveCoinBalance += (double)totalWinnings;
                UpdateUserBalanceInDB();
                
                if (totalWinAmount > 0)
                {
                    MessageBox.Show($"You won {totalWinAmount.ToString("0.00")} HIVE (including your original bet back)!", "Winner!", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            currentBets.Clear();
            BetCanvas.Children.Clear();
            UpdateUI();
        }

        /// <summary>
        /// Zero wins only for the key "0" and loses every other key, including "even". Number keys
        /// are parsed and compared directly, and a non-numeric key not listed here never wins.
        /// </summary>
        private bool IsWinningBet(string betType, int number)
        {
            if (number == 0 && betType == "0") return true;
            if (number == 0) return false;

            switch (betType)
            {
                case "red": return redNumbers.Contains(number);
                // Black is any non-zero number not in redNumbers.
                case "black": return !redNumbers.Contains(number);
                case "even": return number % 2 == 0;
                case "odd": return number % 2 == 1;
                case "1-18": return number >= 1 && number <= 18;
                case "19-36": return number >= 19 && number <= 36;
                case "1st12": return number >= 1 && number <= 12;
                case "2nd12": return number >= 13 && number <= 24;
                case "3rd12": return number >= 25 && number <= 36;
                // Columns: "2to1_1" covers 1, 4, ..., 34; "2to1_2" covers 2, 5, ..., 35; "2to1_3"
                // covers 3, 6, ..., 36.
                case "2to1_1": return number >= 1 && number <= 34 && number % 3 == 1;
                case "2to1_2": return number >= 2 && number <= 35 && number % 3 == 2;
                case "2to1_3": return number >= 3 && number <= 36 && number % 3 == 0;
                default:
                    if (int.TryParse(betType, out int bettedNumber))
                    {
                        return number == bettedNumber;
                    }
                    return false;
            }
        }

        /// <summary>
        /// Profit per unit staked: 35 for a single number including "0", 2 for dozens and columns,
        /// 1 for even-money bets, and 0 for any other non-numeric key.
        /// </summary>
        private decimal GetPayoutMultiplier(string betType)
        {
            switch (betType)
            {
                case "0": return 35;
                case "1st12": case "2nd12": case "3rd12":
                case "2to1_1": case "2to1_2": case "2to1_3":
                    return 2;
                case "1-18": case "19-36": case "red": case "black": case "even": case "odd":
                    return 1;
                default:
                    if (int.TryParse(betType, out _))
                    {
                        return 35;
                    }
                    return 0;
            }
        }

        /// <summary>
        /// Removes bets and chips only when idle; no balance changes here because stakes are taken
        /// only when a spin starts.
        /// </summary>
        private void ClearBets()
        {
            if (!isSpinning)
            {
                currentBets.Clear();
                BetCanvas.Children.Clear();
                UpdateUI();
            }
        }

        /// <summary>
        /// Checks the running total plus one chip against the balance: with a balance of 10, bets
        /// of 8 and a chip of 5, the total of 13 is refused. Nothing is deducted until the spin.
        /// </summary>
        private void PlaceBet(string betType)
        {
            if (isSpinning) return;

            decimal newTotal = currentBets.Values.Sum() + currentChipValue;
            if ((double)newTotal > hiveCoinBalance)
            {
                MessageBox.Show("Not enough HIVE for this bet", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (currentBets.ContainsKey(betType))
            {
                currentBets[betType] += currentChipValue;
            }
            else
            {
                currentBets[betType] = currentChipValue;
            }

            // Play chip sound
            chipSound.Position = TimeSpan.Zero;
            chipSound.Play();

            UpdateUI();
        }

        /// <summary>
        /// Parses with the current culture and accepts any amount above 0 up to 10000 as the new
        /// chip value.
        /// </summary>
        private void SetCustomChipValue()
        {
            if (!isSpinning && decimal.TryParse(CustomBetAmount.Text, out decimal customValue))
            {
                if (customValue <= 0 || customValue > 10000)
                {
                    MessageBox.Show("Please enter an amount between 0.01 and 10,000", "Invalid Input",
                                  MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                currentChipValue = customValue;
                UpdateUI();
            }
            else
            {
                MessageBox.Show("Please enter a valid bet amount", "Invalid Input",
                              MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Chip buttons carry their value in Tag; decimal.Parse throws if that Tag is not a number.
        /// </summary>
        private void SelectChipValue(object sender, RoutedEventArgs e)
        {
            if (!isSpinning && sender is Button btn && btn.Tag != null)
            {
                currentChipValue = decimal.Parse(btn.Tag.ToString());
                UpdateUI();
            }
        }

        private void ChipButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                btn.Effect = new DropShadowEffect
                {
                    Color = Colors.White,
                    BlurRadius = 20,
                    ShadowDepth = 0,
                    Opacity = 0.8
                };
            }
        }

        private void ChipButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                btn.Effect = null;
            }
        }

        /// <summary>
        /// Stops the animation and disposes the connection; the balance is not written on close.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            spinTimer?.Stop();
            if (_conn != null)
            {
                _conn.Dispose();
                _conn = null;
            }
            base.OnClosed(e);
        }

        private void SpinButton_Click(object sender, RoutedEventArgs e) => StartWheelSpin();
        private void ClearBetsButton_Click(object sender, RoutedEventArgs e) => ClearBets();
        
        /// <summary>
        /// The button's Tag becomes the bet key, for example "17"; PlaceBet records the stake and
        /// AddChipVisual draws a chip over the button.
        /// </summary>
        private void NumberBet_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag != null)
            {
                PlaceBet(btn.Tag.ToString());
                AddChipVisual(btn);
            }
        }

        private void SpecialBet_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag != null)
            {
                PlaceBet(btn.Tag.ToString());
                AddChipVisual(btn);
            }
        }

        /// <summary>
        /// Centres a 20 by 20 chip on the button in BetCanvas coordinates: a 60 by 30 button at
        /// (100, 40) gets the chip at (100 + 30 - 10, 40 + 15 - 10) = (120, 45).
        /// </summary>
        private void AddChipVisual(Button betButton)
        {
            Ellipse chip = new Ellipse
            {
                Width = 20,
                Height = 20,
                Fill = GetChipBrush(currentChipValue),
                Stroke = Brushes.White,
                StrokeThickness = 1,
                Tag = betButton.Tag.ToString()
            };

            var position = betButton.TranslatePoint(new Point(0, 0), BetCanvas);
            Canvas.SetLeft(chip, position.X + (betButton.ActualWidth / 2) - 10);
            Canvas.SetTop(chip, position.Y + (betButton.ActualHeight / 2) - 10);

            BetCanvas.Children.Add(chip);
        }

        /// <summary>
        /// Only exact chip values get a colour; any other amount, such as a custom 2.5, draws
        /// white.
        /// </summary>
        private Brush GetChipBrush(decimal value) => value switch
        {
            _ when value == 1m => Brushes.Blue,
            _ when value == 5m => Brushes.Red,
            _ when value == 25m => Brushes.Green,
            _ when value == 100m => Brushes.Yellow,
            _ when value == 500m => Brushes.Purple,
            _ when value == 1000m => Brushes.Orange,
            _ => Brushes.White
        };

        private void AddCustomBet_Click(object sender, RoutedEventArgs e) => SetCustomChipValue();
        private void ChipSelect_Click(object sender, RoutedEventArgs e) => SelectChipValue(sender, e);
    }
}
