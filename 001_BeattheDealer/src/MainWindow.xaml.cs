/*
 * Runs a small card game against a dealer for users stored in a MySQL database, with the window
 * handling login, play and balance display. GameManager holds one round's state: it deals a
 * shuffled deck, lets the player take up to three of four center cards, draws dealer cards and
 * settles the bet against PlayerChips. The window reads that state to rebuild its panels, and the
 * two callbacks set in the constructor write each settled result back to the users balance and the
 * btd_stats table. Login loads the balance into GameManager, and an optional remembered login is
 * kept in user settings, encrypted per Windows user.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BeattheDealer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One connection, opened in the constructor, shared by every query in the window.
        /// </summary>
        private MySqlConnection _conn;
        private bool isLoggedIn = false;
        private User _currentUser;
        /// <summary>
        /// Holds the chips and round state for the whole session; a successful login overwrites its
        /// chips with the stored balance.
        /// </summary>
        private GameManager gameManager = new GameManager();

        /// <summary>
        /// One leaderboard row, built by LoadLeaderboard with Rank counting up from 1 in query
        /// order.
        /// </summary>
        public class LeaderboardEntry
        {
            public int Rank { get; set; }
            public string Name { get; set; }
            public double TotalWon { get; set; }
            public int WinRate { get; set; }

            public string DisplayName => GetTrophy(Rank) + " " + Name;
            /// <summary>
            /// Ranks 1 to 3 get a symbol; any other rank prints as its number and a dot, so rank 4
            /// shows as "4.".
            /// </summary>
            private static string GetTrophy(int rank)
            {
                return rank switch
                {
                    1 => "🏆",
                    2 => "🥈",
                    3 => "🥉",
                    _ => $"{rank}.",
                };
            }
        }

        /// <summary>
        /// ConnectDatabase must run before LoadLeaderboard, because the leaderboard query uses
        /// _conn; if opening fails, the exception leaves the constructor.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ConnectDatabase();

            // Evaluate calls this on every settled round, so the new chip count is written to the
            // users table, then the balance and history list are updated through the Dispatcher.
            gameManager.OnResultEvaluated = (result) =>
            {
                UpdateUserBalanceInDB();

                Dispatcher.Invoke(() =>
                {
                    RefreshBalanceUI();
                    HistoryListBox.Items.Insert(0, $"You: {gameManager.PlayerTotal} vs Dealer: {gameManager.DealerTotal} — Result: {result}");
                });
            };
            // Only a logged-in user's results reach btd_stats; without a user the stats are
            // dropped.
            gameManager.OnStatsUpdated = (won, amount) =>
            {
                if (_currentUser != null)
                {
                    UpdateBtDealerStats(won, amount);
                }
            };
            LoadLeaderboard();
            LoginUsernameBox.Text = Properties.Settings.Default.SavedUsername;
            // A saved password is decrypted before display; Remember Me starts checked only when
            // that gives a non-empty password.
            LoginPasswordBox.Password = UnprotectSetting(Properties.Settings.Default.SavedPassword);
            RememberMeToggle.IsChecked = !string.IsNullOrEmpty(LoginPasswordBox.Password);
        }

        /// <summary>
        /// Encrypts with Windows DPAPI under the current user scope, so only the same Windows
        /// account can decrypt it; null is stored as an encrypted empty string.
        /// </summary>
        private static string ProtectSetting(string value)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses ProtectSetting; empty input, text that is not Base64, or data that fails to
        /// decrypt comes back unchanged rather than throwing.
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
        /// "Username" acts as placeholder text: focusing the box clears it so typing starts empty.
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
        /// Puts the grey placeholder back when the box is left blank or only whitespace.
        /// </summary>
        private void UsernameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LoginUsernameBox.Text))
            {
                LoginUsernameBox.Text = "Username";
                LoginUsernameBox.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));
            }
        }

        // --- User & Balance Management ---
        public class User
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public double HiveCoinBalance { get; set; }
        }

        // --- Cards ---
        public enum Suit
        {
            Hearts,
            Diamonds,
            Clubs,
            Spades
        }

        /// <summary>
        /// Face cards count 10 and an ace counts 11 here; CalculateTotal later lowers aces to 1
        /// when needed.
        /// </summary>
        public class Card
        {
            public string Rank { get; set; }
            public Suit Suit { get; set; }

            public int Value => Rank switch
            {
                "A" => 11,
                "K" or "Q" or "J" => 10,
                _ => int.Parse(Rank),
            };

            public override string ToString() => $"{Rank} of {Suit}";
        }

        // --- Game State ---
        public class GameManager
        {
            /// <summary>
            /// A fresh 52-card list from each StartGame; the first seven cards are dealt and the
            /// rest go unused.
            /// </summary>
            private List<Card> deck;

            public Action<string> OnResultEvaluated;
            public Action<bool, int> OnStatsUpdated;

            public List<Card> DealerCards { get; private set; } = new List<Card>();
            public List<Card> CenterCards { get; private set; } = new List<Card>();
            public List<Card> PlayerCards { get; private set; } = new List<Card>();
            /// <summary>
            /// The dealer cards Evaluate actually drew, in order; RevealDealerCardsAnimated shows
            /// only these.
            /// </summary>
            public List<Card> DealerCardsRevealed { get; private set; } = new List<Card>();

            public double PlayerChips { get; private set; } = 1000;
            public int CurrentBet { get; private set; } = 100;
            public string LastResult { get; private set; } = "";

            public bool IsRoundActive { get; set; }
            public int RevealedDealerCardCount { get; private set; }

            public bool RoundStarted => IsRoundActive && PlayerCards.Count == 0;
            public bool RoundEnded => !IsRoundActive;
            /// <summary>
            /// Counts only the first RevealedDealerCardCount dealer cards, so it is 0 until
            /// Evaluate or RevealNextDealerCard raises that count.
            /// </summary>
            public int DealerTotal => CalculateTotal(DealerCards.Take(RevealedDealerCardCount).ToList());
            public int PlayerTotal => CalculateTotal(PlayerCards);
            /// <summary>
            /// The hand is full at three picked cards, which is when Card_Click settles the round.
            /// </summary>
            public bool ShouldAutoReveal => PlayerCards.Count >= 3;
            public bool CanAffordToPlay => PlayerChips >= CurrentBet;

            /// <summary>
            /// Dealer gets deck cards 0 to 2 and the center gets cards 3 to 6, so they never share
            /// a card; the revealed count resets so the dealer total hides again.
            /// </summary>
            public void StartGame()
            {
                IsRoundActive = true;
                deck = GenerateShuffledDeck();
                DealerCards = deck.Take(3).ToList();
                CenterCards = deck.Skip(3).Take(4).ToList();
                PlayerCards.Clear();
                RevealedDealerCardCount = 0;
            }

            public void PlayerPickCard(Card card)
            {
                // Picks are ignored once the round is over, the hand has three cards, or the card
                // is not still in the center; this also stops the same card being taken twice.
                if (!IsRoundActive || PlayerCards.Count >= 3 || !CenterCards.Contains(card))
                    return;

                PlayerCards.Add(card);
                CenterCards.Remove(card);
            }

            public void RevealNextDealerCard()
            {
                if (RevealedDealerCardCount < DealerCards.Count)
                    RevealedDealerCardCount++;
            }

            /// <summary>
            /// The dealer takes its three cards one at a time and stops at 17 or more, or as soon
            /// as it is ahead of the player. Example: player 18, dealer 5, 9, 8 gives 5, then 14,
            /// then 22, which stops at 17 or more and busts, so the player wins.
            /// </summary>
            public string Evaluate()
            {
                int playerTotal = CalculateTotal(PlayerCards);
                int dealerTotal = 0;

                // Dealer draws until reaching 17 or getting ahead of the player
                DealerCardsRevealed.Clear();
                foreach (var card in DealerCards)
                {
                    DealerCardsRevealed.Add(card);
                    RevealedDealerCardCount = DealerCardsRevealed.Count;
                    dealerTotal = CalculateTotal(DealerCardsRevealed);

                    // Checked before the player comparison, so a dealer total over 21 also ends
                    // the drawing here.
                    if (dealerTotal >= 17)
                        break;
                    if (dealerTotal > playerTotal)
                        break;
                }

                string result;
                // A player over 21 loses whatever the dealer holds, even if the dealer also went
                // over.
                if (playerTotal > 21)
                    result = "Bust!";
                else if (dealerTotal > 21 || playerTotal > dealerTotal)
                    result = "You win!";
                else if (playerTotal == dealerTotal)
                    result = "Push!";
                else
                    result = "Dealer wins!";

                // A win adds the bet, a push leaves chips alone, and a bust or loss removes the
                // bet with the balance held at 0 or above.
                if (result == "You win!")
                    PlayerChips += CurrentBet;
                else if (result != "Push!")
                    PlayerChips = Math.Max(0, PlayerChips - CurrentBet);

                // Stats run before the result callback, and the amount passed is always the bet;
                // UpdateBtDealerStats decides what to count.
                OnStatsUpdated?.Invoke(result == "You win!", CurrentBet);
                OnResultEvaluated?.Invoke(result);
                return result;
            }

            public void SetPlayerChips(double amount)
            {
                PlayerChips = amount;
            }

            /// <summary>
            /// Builds one card for each of the 4 suits and 13 ranks, then shuffles by sorting on a
            /// new random Guid per card.
            /// </summary>
            private List<Card> GenerateShuffledDeck()
            {
                var suits = Enum.GetValues(typeof(Suit)).Cast<Suit>();
                string[] ranks = { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };

                return suits
                    .SelectMany(suit => ranks, (suit, rank) => new Card { Rank = rank, Suit = suit })
                    .OrderBy(_ => Guid.NewGuid())
                    .ToList();
            }

            /// <summary>
            /// Counts every ace as 11 first, then takes 10 off per ace while the total is over 21.
            /// Example: A, K, A sums to 32; one ace gives 22, the second gives 12, and the loop
            /// stops.
            /// </summary>
            private int CalculateTotal(List<Card> cards)
            {
                int total = cards.Sum(c => c.Value);
                int aces = cards.Count(c => c.Rank == "A");

                // Count aces as 1 instead of 11 while the hand is over 21
                while (total > 21 && aces-- > 0)
                    total -= 10;

                return total;
            }
        }

        /// <summary>
        /// Copies the game's chip count into the logged-in user so both balance displays agree;
        /// with no user it does nothing.
        /// </summary>
        private void RefreshBalanceUI()
        {
            if (_currentUser != null)
            {
                _currentUser.HiveCoinBalance = gameManager.PlayerChips;
                BalanceText.Text = $"Balance: {_currentUser.HiveCoinBalance:N2} HIVE";
            }
        }

        private void UpdateBtDealerStats(bool won, int amount)
        {
            if (_currentUser == null || _conn == null) return;

            // Inserts a first row for the user; when a row with the same unique key already
            // exists, it adds one game, adds the win flag, and adds the amount with total_won kept
            // at 0 or above.
            string query = @"
    INSERT INTO btd_stats (user_id, games_played, games_won, total_won)
    VALUES (@id, 1, @win, @amount)
    ON DUPLICATE KEY UPDATE
        games_played = games_played + 1,
        games_won = games_won + @win,
        total_won = GREATEST(total_won + @amount, 0);";

            using var cmd = new MySqlCommand(query, _conn);
            cmd.Parameters.AddWithValue("@id", _currentUser.Id);
            cmd.Parameters.AddWithValue("@win", won ? 1 : 0);
            // Only wins add to total_won; a loss or push passes 0 and only raises games_played.
            cmd.Parameters.AddWithValue("@amount", won ? amount : 0);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error updating Beat the Dealer stats: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the leaderboard with the ten highest total_won rows, joined to usernames.
        /// </summary>
        private void LoadLeaderboard()
        {
           
            var entries = new List<LeaderboardEntry>();
            int rank = 1;

            string query = @"
        SELECT u.username, s.total_won, s.games_won, s.games_played
        FROM btd_stats s
        JOIN users u ON u.id = s.user_id
        ORDER BY s.total_won DESC
        LIMIT 10";

            using var cmd = new MySqlCommand(query, _conn);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string name = reader.GetString("username");
                double won = reader.GetDouble("total_won");
                int gamesWon = reader.GetInt32("games_won");
                int played = reader.GetInt32("games_played");
                // Integer percentage truncated toward zero, for example 7 wins in 9 games is 77.7,
                // shown as 77; a user with no games shows 0.
                int winRate = played > 0 ? (int)((double)gamesWon / played * 100) : 0;

                entries.Add(new LeaderboardEntry
                {
                    Rank = rank++,
                    Name = name,
                    TotalWon = won,
                    WinRate = winRate
                });
            }

            LeaderboardList.ItemsSource = entries;
        }

        /// <summary>
        /// Logout clears the user and hides the game; when logged out the button only shows the
        /// login panel.
        /// </summary>
        private void LoginLogoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (isLoggedIn)
            {
                isLoggedIn = false;
                _currentUser = null;
                UsernameText.Visibility = Visibility.Collapsed;
                BalanceText.Visibility = Visibility.Collapsed;
                GetCoinsButton.Visibility = Visibility.Collapsed;
                GamePanel.Visibility = Visibility.Collapsed;
                LoginPanel.Visibility = Visibility.Visible;
                LoginLogoutButton.Content = "Login";
            }
            else
            {
                LoginPanel.Visibility = Visibility.Visible;
            }
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            // Only the username is trimmed; the password is checked exactly as typed.
            string username = LoginUsernameBox.Text.Trim();
            string password = LoginPasswordBox.Password;

            try
            {
                var user = GetUserFromDatabase(username, password);

                // Bad credentials return here, before the remembered-login settings below are
                // written.
                if (user == null)
                {
                    MessageBox.Show("Invalid credentials.", "Login Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                _currentUser = user;
                // The stored balance becomes the game's chip count, so later rounds play and save
                // against it.
                gameManager.SetPlayerChips(user.HiveCoinBalance);
                isLoggedIn = true;

                UsernameText.Text = "User: " + user.Name;
                BalanceText.Text = $"Balance: {user.HiveCoinBalance:N2} HIVE";
                UsernameText.Visibility = Visibility.Visible;
                BalanceText.Visibility = Visibility.Visible;
                GetCoinsButton.Visibility = Visibility.Visible;
                LoginPanel.Visibility = Visibility.Collapsed;
                LoginLogoutButton.Content = "Logout";

                GamePanel.Visibility = Visibility.Visible;
                RefreshUI();
                RefreshBalanceUI();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Database error: " + ex.Message);
            }
            // Runs after the try block, so a database error still saves or clears the remembered
            // login.
            if (RememberMeToggle.IsChecked == true)
            {
                Properties.Settings.Default.SavedUsername = username;
                Properties.Settings.Default.SavedPassword = ProtectSetting(password);
                Properties.Settings.Default.Save();
            }
            else
            {
                // Saving the placeholder text rather than empty makes the box show "Username" on
                // the next start.
                Properties.Settings.Default.SavedUsername = "Username";
                Properties.Settings.Default.SavedPassword = "";
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Finds the user by name only, then checks the typed password against the stored BCrypt
        /// hash; an unknown name and a wrong password both return null, so the caller cannot tell
        /// them apart.
        /// </summary>
        private User GetUserFromDatabase(string username, string password)
        {
            const string query = "SELECT id, username, password, balance FROM users WHERE username = @u LIMIT 1";
            using var cmd = new MySqlCommand(query, _conn);
            cmd.Parameters.AddWithValue("@u", username);

            using var reader = cmd.ExecuteReader();
            if (!reader.Read())
                return null;

            var hashedPassword = reader.GetString("password");

            // Compare the typed password with the hashed one from MySQL
            bool passwordMatches = BCrypt.Net.BCrypt.Verify(password, hashedPassword);

            if (!passwordMatches)
                return null;

            return new User
            {
                Id = reader.GetInt32("id"),
                Name = reader.GetString("username"),
                HiveCoinBalance = reader.GetDouble("balance")
            };
        }


        // --- Database Connection ---
        private void ConnectDatabase()
        {
            // Reads the connection string named BeattheDealerDb from the application config file;
            // a missing entry throws here.
            string connectionString = ConfigurationManager.ConnectionStrings["BeattheDealerDb"].ConnectionString;
            _conn = new MySqlConnection(connectionString);
            _conn.Open();
        }

        // --- Game Logic ---
        private void StartGame_Click(object sender, RoutedEventArgs e)
        {
            // The same test as CanAffordToPlay: a round needs at least the current bet of 100 in
            // chips.
            if (gameManager.PlayerChips < gameManager.CurrentBet)
            {
                MessageBox.Show("Not enough HIVE coins to play!", "Insufficient Balance", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            gameManager.StartGame();
            RefreshUI();

            StartGameButton.Visibility = Visibility.Collapsed;
            RevealButton.Visibility = Visibility.Visible;
            // Reloads the leaderboard so rankings written by earlier rounds appear.
            LoadLeaderboard();
        }

        private void Card_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on buttons drawn before the round ended are ignored.
            if (!gameManager.IsRoundActive) return;

            // Each center button carries its Card in Tag, put there by RefreshUI.
            if (sender is Button btn && btn.Tag is Card card)
            {
                gameManager.PlayerPickCard(card);

                // The third pick settles the round without the Reveal button. IsRoundActive goes
                // false first so RefreshUI stops drawing center buttons and shows the Start
                // button.
                if (gameManager.ShouldAutoReveal)
                {
                    // Auto-reveal after 3 cards
                    gameManager.IsRoundActive = false;

                    // Evaluate first to set PlayerTotal and DealerTotal
                    gameManager.Evaluate();

                    // Then refresh the UI
                    RefreshUI(true);

                    UpdateUserBalanceInDB();
                    RevealButton.Visibility = Visibility.Collapsed;
                    StartGameButton.Visibility = Visibility.Visible;
                }
                else
                {
                    // Redraws so the picked card moves from the center row to the hand.
                    RefreshUI();
                }
            }
        }

        private async void Reveal_Click(object sender, RoutedEventArgs e)
        {
            // Marking the round over at once makes a second click during the delays below return
            // here.
            if (!gameManager.IsRoundActive) return;

            gameManager.IsRoundActive = false;

            // Evaluate first to calculate totals
            string result = gameManager.Evaluate();
            ResultText.Text = result;
            ResultText.Visibility = Visibility.Visible;

            // The result text stays on screen for three seconds before the dealer's cards are
            // flipped.
            await Task.Delay(3000);

            ResultText.Visibility = Visibility.Collapsed;
            UpdateUserBalanceInDB();
            await RevealDealerCardsAnimated();
  
            RevealButton.Visibility = Visibility.Collapsed;
            StartGameButton.Visibility = Visibility.Visible;
        }



        /// <summary>
        /// Writes the in-memory chip count as the user's stored balance, reopening the shared
        /// connection first if it is not open; an open failure shows a message and skips the write.
        /// </summary>
        private void UpdateUserBalanceInDB()
        {
            if (_currentUser == null || _conn == null) return;

            // Safety check to reconnect if needed
            if (_conn.State != System.Data.ConnectionState.Open)
            {
                try { _conn.Open(); }
                catch (Exception ex)
                {
                    MessageBox.Show("Error updating balance: " + ex.Message, "DB Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            const string query = "UPDATE users SET balance = @b WHERE id = @id";
            using var cmd = new MySqlCommand(query, _conn);

            // We use gameManager.PlayerChips because that is the active game balance
            cmd.Parameters.AddWithValue("@b", gameManager.PlayerChips);
            cmd.Parameters.AddWithValue("@id", _currentUser.Id);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (MySqlException ex)
            {
                MessageBox.Show("Error updating balance: " + ex.Message, "DB Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows only the dealer cards Evaluate drew: each is added face down, then turned over
        /// after half a second, so three cards take about 1.5 seconds.
        /// </summary>
        private async Task RevealDealerCardsAnimated()
        {
            DealerCardsPanel.Children.Clear();
            foreach (var card in gameManager.DealerCardsRevealed)
            {
                var border = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(60, 60, 80)),
                    CornerRadius = new CornerRadius(8),
                    Margin = new Thickness(5),
                    Padding = new Thickness(10),
                    Child = new TextBlock
                    {
                        Text = "🂠",
                        FontSize = 18,
                        FontWeight = FontWeights.Bold
                    }
                };

                DealerCardsPanel.Children.Add(border);
                await Task.Delay(500);

                ((TextBlock)border.Child).Text = card.ToString();
            }


            // DealerTotal is set by Evaluate to cover the drawn cards, so it matches what was just
            // shown.
            DealerValueText.Text = $"Total: {gameManager.DealerTotal}";

            UpdateUserBalanceInDB();
        }

        /// <summary>
        /// Rebuilds all three card panels from GameManager state; showDealerCards turns dealer
        /// faces and the dealer total visible, otherwise they stay hidden.
        /// </summary>
        private void RefreshUI(bool showDealerCards = false)
        {
            if (gameManager == null) return;

            DealerCardsPanel.Children.Clear();
            CenterCardsPanel.Children.Clear();
            PlayerCardsPanel.Children.Clear();

            // --- Dealer cards ---
            foreach (var card in gameManager.DealerCards)
            {
                // A dealer card shows its face only when asked and when it is among the cards
                // counted as revealed; later cards stay face down.
                bool revealed = gameManager.DealerCards.IndexOf(card) < gameManager.RevealedDealerCardCount;
                DealerCardsPanel.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(60, 60, 80)),
                    CornerRadius = new CornerRadius(8),
                    Margin = new Thickness(5),
                    Padding = new Thickness(10),
                    Child = new TextBlock
                    {
                        Text = (showDealerCards && revealed) ? card.ToString() : "🂠",
                        FontSize = 18,
                        FontWeight = FontWeights.Bold
                    }
                });
            }

            DealerValueText.Text = showDealerCards ? $"Total: {gameManager.DealerTotal}" : "Total: ?";

            // --- Center cards ---
            if (gameManager.IsRoundActive)
            {
                foreach (var card in gameManager.CenterCards)
                {
                    var btn = new Button
                    {
                        Content = "🂠",
                        Tag = card,
                        Margin = new Thickness(5),
                        FontSize = 60,
                        FontWeight = FontWeights.Bold,
                        Style = (Style)FindResource("FlatButton"),
                        IsEnabled = gameManager.IsRoundActive
                    };

                    btn.Click += Card_Click;
                    CenterCardsPanel.Children.Add(btn);
                }
            }

            // --- Player hand ---
            foreach (var card in gameManager.PlayerCards)
            {
                PlayerCardsPanel.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(40, 40, 60)),
                    CornerRadius = new CornerRadius(8),
                    Margin = new Thickness(5),
                    Padding = new Thickness(10),
                    Child = new TextBlock
                    {
                        Text = card.ToString(),
                        FontSize = 18,
                        FontWeight = FontWeights.Bold
                    }
                });
            }

            PlayerValueText.Text = $"Total: {gameManager.PlayerTotal}";
            ChipsText.Text = $"Balance: {gameManager.PlayerChips:N2} HIVE";

            // --- Buttons ---
            if (!gameManager.IsRoundActive)
            {
                StartGameButton.Visibility = Visibility.Visible;
                RevealButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                StartGameButton.Visibility = Visibility.Collapsed;
                // Reveal appears only after at least one card is picked, so a round cannot be
                // settled on an empty hand.
                RevealButton.Visibility = gameManager.PlayerCards.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            RefreshBalanceUI();
        }

        private void TopPlayers_Click(object sender, RoutedEventArgs e)
        {
            // Opens the leaderboard as a modal window owned by this one.
            new LeaderboardWindow { Owner = this }.ShowDialog();
        }

        private void GetMoreCoins_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute makes the system open the address with the default browser rather
            // than run it as a program.
            var psi = new ProcessStartInfo
            {
                FileName = "https://shop.example/store",
                UseShellExecute = true // required to open default browser
            };
            Process.Start(psi);
        }
    }
}
