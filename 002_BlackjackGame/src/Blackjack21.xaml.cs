/*
 * Runs one blackjack table in a WPF window against a MySQL-stored account. The login handler loads
 * a User whose password passes a BCrypt check, and the start handler validates the bet before
 * dealing. Hit, Stand, Double and Split then change private card lists and mirror them into bound
 * observable collections. PlayDealerHand finishes the dealer's hand and scores it as one hand or
 * two. EndGame settles the in-memory balance and writes the balance, a result row and the stats.
 * All database methods share one connection, which each opens on demand and which is closed when
 * the window closes, while gameInProgress decides which actions respond.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net.Http.Json;
using BCrypt.Net;

namespace BlackjackGame
{
    public partial class Blackjack21 : Window
    {
        /// <summary>
        /// A new deck is built and shuffled for each round in StartNewGame. Every card dealt in
        /// that round is drawn from it.
        /// </summary>
        private Deck deck;
        /// <summary>
        /// These lists hold the cards that scoring uses, and their IsFaceUp flags count in
        /// CalculateScore. The public collections below hold separate display copies.
        /// </summary>
        private List<Card> dealerHand;
        private List<Card> playerHand;
        private List<Card> splitHand; 
        /// <summary>
        /// int.TryParse writes this value before the later checks run, so a rejected entry still
        /// overwrites it. DoubleButton_Click doubles it, and EndGame settles and records whatever
        /// value it holds at that point.
        /// </summary>
        private int currentBet = 0;
        /// <summary>
        /// Set true once the cards are dealt and false in EndGame. Hit, Stand and Double do nothing
        /// while it is false, and logout is refused while it is true.
        /// </summary>
        private bool gameInProgress = false;
        /// <summary>
        /// isSplit marks a round with two hands. playingSplitHand chooses which hand Hit adds to
        /// and what Stand does next. StartNewGame clears both.
        /// </summary>
        private bool isSplit = false;
        private bool playingSplitHand = false;
        /// <summary>
        /// A single connection serves every query. Each database method opens it if it is not
        /// already open, and it stays open until OnClosed.
        /// </summary>
        private MySqlConnection? dbConnection;
        /// <summary>
        /// Stays null until a successful login and is cleared on logout. Its balance changes in
        /// memory during settlement and is written back by UpdateUserBalance.
        /// </summary>
        private User? _currentUser;
        private bool isLoggedIn = false;
        /// <summary>
        /// These collections hold new Card copies made with an explicit face-up flag. To reveal a
        /// card, the code replaces its entry rather than changing it in place.
        /// </summary>
        public ObservableCollection<Card> DealerHand { get; set; } = new ObservableCollection<Card>();
        public ObservableCollection<Card> PlayerHand { get; set; } = new ObservableCollection<Card>();
        public ObservableCollection<Card> SplitHand { get; set; } = new ObservableCollection<Card>();

        public Blackjack21()
        {
            InitializeComponent();
            // Setting the window as its own DataContext exposes the three public hand collections
            // to bindings.
            DataContext = this;

            var connectionString = ConfigurationManager.ConnectionStrings["BlackjackDb"].ConnectionString;
            // Creating the connection does not open it. The first database call opens it.
            dbConnection = new MySqlConnection(connectionString);

            // Nobody is logged in yet, so this hides the user and balance labels.
            UpdateBalanceDisplay();
            ShowGameControls(false);
            LoginArea.Visibility = Visibility.Collapsed;
        }

        protected override void OnClosed(EventArgs e)
        {
            dbConnection?.Close();
            dbConnection?.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// The checks run in order: logged in, not blank, a positive integer, at least 100, then no
        /// more than the balance. For example, "50" fails the minimum, and 500 against a balance of
        /// 400 fails the last check. No money moves here, because settlement happens in EndGame.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoggedIn || _currentUser == null)
            {
                ShowResultMessage("Please login first!", false);
                return;
            }

            if (string.IsNullOrWhiteSpace(BetAmount.Text))
            {
                ShowResultMessage("Please enter a bet amount!", false);
                return;
            }

            if (!int.TryParse(BetAmount.Text, out currentBet) || currentBet <= 0)
            {
                ShowResultMessage("Invalid bet amount!", false);
                return;
            }

            if (currentBet < 100)
            {
                ShowResultMessage("Minimum bet is 100!", false);
                return;
            }

            if (currentBet > _currentUser.HiveCoinBalance)
            {
                ShowResultMessage("Bet exceeds balance!", false);
                return;
            }

            StartNewGame();
        }

        /// <summary>
        /// Clears both sets of hands, deals two cards each in alternating order, and checks for a
        /// player blackjack straight away. The fourth card is drawn with a different DrawCard
        /// argument from the first three.
        /// </summary>
        private void StartNewGame()
        {
            deck = new Deck();
            deck.Shuffle();
            dealerHand = new List<Card>();
            playerHand = new List<Card>();
            splitHand = new List<Card>();

            DealerHand.Clear();
            PlayerHand.Clear();
            SplitHand.Clear();

            // Disable bet input during game
            BetAmount.IsEnabled = false;

            playerHand.Add(deck.DrawCard(false));
            dealerHand.Add(deck.DrawCard(false));
            playerHand.Add(deck.DrawCard(false));
            dealerHand.Add(deck.DrawCard(true));

            // Among the display copies, the dealer's first card is shown face up and the second
            // face down.
            DealerHand.Add(new Card(dealerHand[0].CardSuit, dealerHand[0].CardValue, true));
            DealerHand.Add(new Card(dealerHand[1].CardSuit, dealerHand[1].CardValue, false));

            foreach (var card in playerHand)
            {
                PlayerHand.Add(new Card(card.CardSuit, card.CardValue, true));
            }

            gameInProgress = true;
            isSplit = false;
            playingSplitHand = false;
            UpdateScores();
            SplitCards.Visibility = Visibility.Collapsed;

            ShowGameControls(true);
            StartButton.Visibility = Visibility.Collapsed;

            // The double and split buttons are enabled only when the opening hand and the balance
            // allow them.
            DoubleButton.IsEnabled = CanDoubleDown();
            SplitButton.IsEnabled = CanSplit();

            // A two-card 21 is settled at once. If the dealer also has 21 the round is a push.
            // Otherwise the extra half bet is added here and EndGame adds the full bet, so a bet
            // of 200 pays 100 + 200 = 300. The cast truncates, so a bet of 101 pays 50 + 101 =
            // 151.
            if (CalculateScore(playerHand) == 21)
            {
                // The private card's flag is set so CalculateScore counts it. Replacing the
                // display entry with a face-up copy makes the collection report the change.
                dealerHand[1].IsFaceUp = true;
                DealerHand[1] = new Card(dealerHand[1].CardSuit, dealerHand[1].CardValue, true);
                UpdateScores();

                if (CalculateScore(dealerHand) == 21)
                {
                    ShowResultMessage("PUSH - Both have Blackjack!", true);
                    EndGame(true, true);
                }
                else
                {
                    ShowResultMessage("BLACKJACK! You win 3:2", true);
                    _currentUser.HiveCoinBalance += (int)(currentBet * 0.5);
                    EndGame(true);
                }
            }
        }

        /// <summary>
        /// Allowed only on the first two cards and only with a balance of at least twice the bet.
        /// For example, a bet of 300 needs a balance of 600.
        /// </summary>
        private bool CanDoubleDown()
        {
            return playerHand.Count == 2 && _currentUser.HiveCoinBalance >= currentBet * 2;
        }


        /// <summary>
        /// Both fields are trimmed before use. Any exception from the lookup is caught and shown in
        /// a message box, which leaves the user logged out.
        /// </summary>
        private void PerformLogin_Click(object sender, RoutedEventArgs e)
        {
            string username = UsernameInput.Text.Trim();
            string password = PasswordInput.Password.Trim();

            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                MessageBox.Show("Username and password required.");
                return;
            }

            try
            {
                // Returns null both for an unknown username and for a wrong password, so both
                // cases show the same message.
                _currentUser = GetUserFromDatabase(username, password);

                if (_currentUser == null)
                {
                    MessageBox.Show("Invalid credentials.", "Login Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                isLoggedIn = true;
                UsernameText.Text = $"User: {_currentUser.Name}";
                BalanceText.Text = $"Balance: {_currentUser.HiveCoinBalance:N2} HIVE";
                UsernameText.Visibility = Visibility.Visible;
                BalanceText.Visibility = Visibility.Visible;
                LoginLogoutButton.Content = "LOGOUT";
                MainGameArea.Visibility = Visibility.Visible;
                LoginArea.Visibility = Visibility.Collapsed;

                PasswordInput.Password = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Database error: " + ex.Message);
            }
        }


        /// <summary>
        /// Looks up a single row by username, using a parameter rather than string building.
        /// BCrypt.Verify then checks the typed password against the stored hash. The User is built
        /// while the reader is still on that row.
        /// </summary>
        private User? GetUserFromDatabase(string username, string password)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open)
                dbConnection.Open();

            using (var cmd = new MySqlCommand("SELECT id, username, password, balance FROM users WHERE username = @user LIMIT 1", dbConnection))
            {
                cmd.Parameters.AddWithValue("@user", username);
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;

                    string storedHash = reader.GetString("password");

                    if (!BCrypt.Net.BCrypt.Verify(password, storedHash))
                        return null;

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
        /// Inserts one history row per settled round. The bet recorded is currentBet at settlement,
        /// so a doubled bet is stored doubled.
        /// </summary>
        private void SaveGameResultToDatabase(string result, int playerScore, int dealerScore)
        {
            if (_currentUser == null || dbConnection == null) return;

            if (dbConnection.State != System.Data.ConnectionState.Open)
                dbConnection.Open();

            using (var cmd = new MySqlCommand(
                "INSERT INTO bj21game_results (user_id, result, bet_amount, player_score, dealer_score) " +
                "VALUES (@uid, @res, @bet, @pscore, @dscore)", dbConnection))
            {
                cmd.Parameters.AddWithValue("@uid", _currentUser.Id);
                cmd.Parameters.AddWithValue("@res", result);
                cmd.Parameters.AddWithValue("@bet", currentBet);
                cmd.Parameters.AddWithValue("@pscore", playerScore);
                cmd.Parameters.AddWithValue("@dscore", dealerScore);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Upserts the player's running stats. ON DUPLICATE KEY takes the update branch when a row
        /// for that key already exists. The amount is 0 on a loss, so a loss adds only to
        /// games_played. A win of 200 adds 1 to games_won and 200 to total_won, and GREATEST keeps
        /// total_won from going below 0.
        /// </summary>
        private void UpdateBlackjackStats(bool won, int amount)
        {
            if (_currentUser == null || dbConnection == null) return;

            if (dbConnection.State != System.Data.ConnectionState.Open)
                dbConnection.Open();

            using (var cmd = new MySqlCommand(@"
                INSERT INTO blackjack_stats (user_id, games_played, games_won, total_won) 
                VALUES (@id, 1, @win, @amount)
                ON DUPLICATE KEY UPDATE
                    games_played = games_played + 1,
                    games_won = games_won + @win,
                    total_won = GREATEST(total_won + @amount, 0)", dbConnection))
            {
                cmd.Parameters.AddWithValue("@id", _currentUser.Id);
                cmd.Parameters.AddWithValue("@win", won ? 1 : 0);
                cmd.Parameters.AddWithValue("@amount", won ? amount : 0);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the in-memory balance as an absolute value. It does not apply a change, so the
        /// last value written wins.
        /// </summary>
        private void UpdateUserBalance()
        {
            if (_currentUser == null || dbConnection == null) return;

            if (dbConnection.State != System.Data.ConnectionState.Open)
                dbConnection.Open();

            using (var cmd = new MySqlCommand("UPDATE users SET balance = @coins WHERE id = @uid", dbConnection))
            {
                cmd.Parameters.AddWithValue("@coins", _currentUser.HiveCoinBalance);
                cmd.Parameters.AddWithValue("@uid", _currentUser.Id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shows either the action buttons or the start button, never both.
        /// </summary>
        private void ShowGameControls(bool show)
        {
            ActionButtons.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            StartButton.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Each call starts a new 2.5 s timer. A timer hides the display only while its own message
        /// is still shown, so one left over from an earlier message does not hide a newer one.
        /// </summary>
        private void ShowResultMessage(string message, bool isWin)
        {
            ResultText.Text = message;
            ResultText.Foreground = isWin ? Brushes.LimeGreen : Brushes.OrangeRed;

            // Mevcut görünürlük
            ResultDisplay.Visibility = Visibility.Visible;

            var fadeIn = new DoubleAnimation { From = 0, To = 1, Duration = TimeSpan.FromSeconds(0.3) };
            var scaleUp = new DoubleAnimation { From = 48, To = 72, Duration = TimeSpan.FromSeconds(0.3) };
           
            // Over 0.3 s the text grows from 48 to 72 points while the panel fades in from
            // transparent.
            ResultText.BeginAnimation(TextBlock.FontSizeProperty, scaleUp);
            ResultDisplay.BeginAnimation(OpacityProperty, fadeIn);

            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.5) };
            timer.Tick += (s, args) =>
            {
                if (ResultText.Text == message)
                    ResultDisplay.Visibility = Visibility.Collapsed;
                timer.Stop();
            };
            timer.Start();
        }


        /// <summary>
        /// Adds one card to whichever hand is active. Any hit disables Double and Split, since the
        /// hand no longer has exactly two cards.
        /// </summary>
        private void HitButton_Click(object sender, RoutedEventArgs e)
        {
            if (!gameInProgress) return;

            if (isSplit && playingSplitHand)
            {
                splitHand.Add(deck.DrawCard(false));
                SplitHand.Add(new Card(splitHand.Last().CardSuit, splitHand.Last().CardValue, true));
                if (CalculateScore(splitHand) > 21)
                {
                    ShowResultMessage("SPLIT HAND BUST!", false);
                    // A bust on the split hand only ends its turn. Play stays on the split hand,
                    // so the next Stand lets the dealer play.
                }
            }
            else
            {
                playerHand.Add(deck.DrawCard(false));
                PlayerHand.Add(new Card(playerHand.Last().CardSuit, playerHand.Last().CardValue, true));
                if (CalculateScore(playerHand) > 21)
                {
                    // In a split round, a bust on the main hand moves play to the split hand
                    // rather than ending the round. Without a split, the bust is a loss settled
                    // right away.
                    if (isSplit)
                    {
                        ShowResultMessage("MAIN HAND BUST!", false);
                        playingSplitHand = true;
                    }
                    else
                    {
                        ShowResultMessage("PLAYER BUST!", false);
                        EndGame(false);
                    }
                }
            }

            UpdateScores();
            DoubleButton.IsEnabled = false;
            SplitButton.IsEnabled = false;
        }

        /// <summary>
        /// Stand has three outcomes. It finishes the split hand and plays the dealer, moves from
        /// the main hand to the split hand, or plays the dealer in an unsplit round.
        /// </summary>
        private void StandButton_Click(object sender, RoutedEventArgs e)
        {
            if (!gameInProgress) return;

            if (isSplit && playingSplitHand)
            {
                playingSplitHand = false;
                PlayDealerHand();
            }
            else if (isSplit && !playingSplitHand)
            {
                playingSplitHand = true;
                ShowResultMessage("PLAYING SPLIT HAND", true);
            }
            else
            {
                PlayDealerHand();
            }
        }

        /// <summary>
        /// Reveals the hole card if it is still face down, draws under the house rule, and then
        /// settles one hand or both.
        /// </summary>
        private void PlayDealerHand()
        {
            if (dealerHand.Count > 1 && !dealerHand[1].IsFaceUp)
            {
                dealerHand[1].IsFaceUp = true;
                DealerHand[1] = new Card(dealerHand[1].CardSuit, dealerHand[1].CardValue, true);
                UpdateScores();
            }

            // The dealer draws on 16 or less and also on a soft 17, a 17 with one ace counted as
            // 11. For example, A+6 and A+A+5 draw, and 10+7 and A+6+10 stand.
            while (CalculateScore(dealerHand) < 17 || (CalculateScore(dealerHand) == 17 && HasSoft17(dealerHand)))
            {
                dealerHand.Add(deck.DrawCard(false));
                DealerHand.Add(new Card(dealerHand.Last().CardSuit, dealerHand.Last().CardValue, true));
                UpdateScores();
            }

            // The scores are read only after the dealer stops drawing. splitScore is 0 and unused
            // when there is no split.
            int dealerScore = CalculateScore(dealerHand);
            int playerScore = CalculateScore(playerHand);
            int splitScore = isSplit ? CalculateScore(splitHand) : 0;

            if (isSplit)
            {
                EvaluateSplitHands(dealerScore, playerScore, splitScore);
            }
            else
            {
                EvaluateSingleHand(dealerScore, playerScore);
            }
        }

        /// <summary>
        /// Unlike CalculateScore, this ignores IsFaceUp. Every ace is first counted as 1, and the
        /// hand is soft 17 when one of them raised to 11 makes 17.
        /// </summary>
        private bool HasSoft17(List<Card> hand)
        {
            int total = 0;
            int aces = 0;
            foreach (var card in hand)
            {
                if (card.CardValue == Card.Value.Ace)
                {
                    aces++;
                    total += 1;
                }
                else if (card.CardValue >= Card.Value.Jack)
                {
                    total += 10;
                }
                else
                {
                    total += (int)card.CardValue;
                }
            }
            // A+A+5 gives a hard total of 7, and 7 + 10 = 17 with aces present, so the result is
            // true. 10+7 gives 17 + 10 = 27, so the result is false.
            return total + 10 == 17 && aces > 0;
        }

        /// <summary>
        /// A player bust is checked first, so the dealer wins even if both hands bust. After that
        /// come a dealer bust, then the higher score, and equal scores such as 19 against 19 are a
        /// push.
        /// </summary>
        private void EvaluateSingleHand(int dealerScore, int playerScore)
        {
            if (playerScore > 21)
            {
                ShowResultMessage("DEALER WINS!", false);
                EndGame(false);
            }
            else if (dealerScore > 21)
            {
                ShowResultMessage("PLAYER WINS!", true);
                EndGame(true);
            }
            else if (dealerScore > playerScore)
            {
                ShowResultMessage("DEALER WINS!", false);
                EndGame(false);
            }
            else if (playerScore > dealerScore)
            {
                ShowResultMessage("PLAYER WINS!", true);
                EndGame(true);
            }
            else
            {
                ShowResultMessage("PUSH!", true);
                EndGame(true, true);
            }
        }

        /// <summary>
        /// Each hand is judged on its own against the same dealer score, and the results are netted
        /// into a single payout.
        /// </summary>
        private void EvaluateSplitHands(int dealerScore, int mainHandScore, int splitHandScore)
        {
            string mainResult = EvaluateHandResult(dealerScore, mainHandScore);
            string splitResult = EvaluateHandResult(dealerScore, splitHandScore);

            int wins = 0, losses = 0, pushes = 0;

            // The buckets are chosen by substring, so "wins (dealer bust)" counts as a win and
            // "busts" as a loss; only "pushes" falls into pushes.
            if (mainResult.Contains("wins")) wins++;
            else if (mainResult.Contains("loses") || mainResult.Contains("busts")) losses++;
            else pushes++;

            if (splitResult.Contains("wins")) wins++;
            else if (splitResult.Contains("loses") || splitResult.Contains("busts")) losses++;
            else pushes++;

            // Each win is worth +currentBet and each loss −currentBet. With a bet of 200, two wins
            // pay +400, and a win plus a loss nets 0, which is shown as a push.
            int payout = (wins - losses) * currentBet;
            _currentUser.HiveCoinBalance += payout;

            if (payout > 0)
                ShowResultMessage($"YOU WIN {payout}!", true);
            else if (payout < 0)
                ShowResultMessage($"YOU LOSE {-payout}!", false);
            else
                ShowResultMessage("PUSH!", true);

            // The net payout has already been applied above, so isSplitGame stops EndGame from
            // moving the balance again. The net result decides what is recorded: above 0 a win,
            // 0 a push.
            EndGame(payout > 0, payout == 0, true);
        }

        /// <summary>
        /// Uses the same order as EvaluateSingleHand: player bust, dealer bust, higher score, then
        /// a tie. The returned text is read back by substring in EvaluateSplitHands.
        /// </summary>
        private string EvaluateHandResult(int dealerScore, int playerScore)
        {
            if (playerScore > 21) return "busts";
            if (dealerScore > 21) return "wins (dealer bust)";
            if (playerScore > dealerScore) return "wins";
            if (dealerScore > playerScore) return "loses";
            return "pushes";
        }

        /// <summary>
        /// Doubles the bet, deals exactly one card and then stands through StandButton_Click. If
        /// that card busts the hand, the dealer still plays, and EvaluateSingleHand then reports a
        /// dealer win because the player bust is checked first.
        /// </summary>
        private void DoubleButton_Click(object sender, RoutedEventArgs e)
        {
            if (!gameInProgress || !CanDoubleDown()) return;

            // Only the stake changes here. For example, 200 becomes 400, which EndGame later adds
            // or subtracts.
            currentBet *= 2;
            UpdateBalanceDisplay();

            playerHand.Add(deck.DrawCard(false));
            PlayerHand.Add(new Card(playerHand.Last().CardSuit, playerHand.Last().CardValue, true));
            UpdateScores();

            StandButton_Click(sender, e);
        }

        /// <summary>
        /// The button toggles state. When logged in it logs out, unless a round is running. When
        /// logged out it swaps the game area for the login form.
        /// </summary>
        private void LoginLogoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (isLoggedIn)
            {
                // A round in progress needs its user to settle, so it is finished before logging out.
                if (gameInProgress)
                {
                    ShowResultMessage("Finish the round first!", false);
                    return;
                }

                // Clearing the user means the next StartButton_Click asks for a login again.
                isLoggedIn = false;
                _currentUser = null;
                LoginLogoutButton.Content = "LOGIN";
                MainGameArea.Visibility = Visibility.Visible;
                LoginArea.Visibility = Visibility.Collapsed;
                UsernameText.Visibility = Visibility.Collapsed;
                BalanceText.Visibility = Visibility.Collapsed;
            }
            else
            {
                LoginArea.Visibility = Visibility.Visible;
                MainGameArea.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Moves the second card into the split hand and gives each hand one new card. Both display
        /// collections are then rebuilt as face-up copies.
        /// </summary>
        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CanSplit()) return;

            splitHand.Add(playerHand[1]);
            playerHand.RemoveAt(1);

            playerHand.Add(deck.DrawCard(false));
            splitHand.Add(deck.DrawCard(false));

            PlayerHand.Clear();
            SplitHand.Clear();

            foreach (var card in playerHand)
                PlayerHand.Add(new Card(card.CardSuit, card.CardValue, true));

            foreach (var card in splitHand)
                SplitHand.Add(new Card(card.CardSuit, card.CardValue, true));

            SplitCards.Visibility = Visibility.Visible;

            UpdateBalanceDisplay();

            // isSplit is set only after the hands are rebuilt. From here on, Hit goes to the main
            // hand until Stand or a main-hand bust moves play to the split hand.
            isSplit = true;
            SplitButton.IsEnabled = false;
            DoubleButton.IsEnabled = false;
            ShowResultMessage("SPLIT ACTIVE", true);
        }

        /// <summary>
        /// Compares CardValue exactly, so a King and a Queen do not qualify even though both count
        /// as 10. The balance must be at least twice the bet.
        /// </summary>
        private bool CanSplit()
        {
            return playerHand.Count == 2 &&
                   playerHand[0].CardValue == playerHand[1].CardValue &&
                   _currentUser.HiveCoinBalance >= currentBet * 2;
        }

        /// <summary>
        /// Ends the round and resets the controls. It then settles the balance unless the split
        /// path has already done so, and persists the balance, a history row and the stats, in that
        /// order.
        /// </summary>
        private void EndGame(bool playerWins, bool isPush = false, bool isSplitGame = false)
        {
            gameInProgress = false;
            UpdateScores();
            ShowGameControls(false);
            StartButton.Visibility = Visibility.Visible;
            BetAmount.IsEnabled = true;

            int playerScore = CalculateScore(playerHand);
            int dealerScore = CalculateScore(dealerHand);
            // Only three labels are recorded, so a split round is stored as a win, a push or a
            // dealer win according to its net payout.
            string result = isPush ? "PUSH" : playerWins ? "PLAYER WINS" : "DEALER WINS";

            // With a balance of 1000 and a bet of 200, a win leaves 1200, a loss 800 and a push
            // 1000.
            if (!isSplitGame)
            {
                if (playerWins && !isPush)
                {
                    _currentUser.HiveCoinBalance += currentBet;
                }
                else if (!isPush)
                {
                    _currentUser.HiveCoinBalance -= currentBet;
                }
            }

            UpdateUserBalance();
            SaveGameResultToDatabase(result, playerScore, dealerScore);
            UpdateBlackjackStats(playerWins && !isPush, currentBet);
            UpdateBalanceDisplay();
        }

        /// <summary>
        /// The player label reads "Score" normally and "Main" in a split round. The dealer label
        /// depends on the round state.
        /// </summary>
        private void UpdateScores()
        {
            PlayerScore.Text = $"Score: {CalculateScore(playerHand)}";

            if (isSplit)
            {
                PlayerScore.Text = $"Main: {CalculateScore(playerHand)}";
                SplitCards.Visibility = Visibility.Visible;
            }

            // While the player is still acting on the main hand, only the dealer's face-up cards
            // are totalled, with "+ ?" while a card is face down. In every other state the full
            // CalculateScore total is shown.
            if (gameInProgress && !playingSplitHand)
            {
                int visibleScore = 0;
                bool hasHiddenCard = false;

                foreach (var card in dealerHand)
                {
                    hasHiddenCard |= !card.IsFaceUp;
                    if (card.IsFaceUp)
                    {
                        if (card.CardValue == Card.Value.Ace)
                            visibleScore += 11;
                        else if (card.CardValue >= Card.Value.Jack)
                            visibleScore += 10;
                        else
                            visibleScore += (int)card.CardValue;
                    }
                }

                // As in CalculateScore, each visible ace drops from 11 to 1 while the total is
                // over 21. A lone face-up ace with a hidden card shows "Score: 11 + ?".
                int visibleAces = dealerHand.Count(c => c.IsFaceUp && c.CardValue == Card.Value.Ace);
                while (visibleScore > 21 && visibleAces > 0)
                {
                    visibleScore -= 10;
                    visibleAces--;
                }

                DealerScore.Text = hasHiddenCard ? $"Score: {visibleScore} + ?" : $"Score: {visibleScore}";
            }
            else
            {
                DealerScore.Text = $"Score: {CalculateScore(dealerHand)}";
            }
        }

        /// <summary>
        /// Face-down cards add nothing. Aces start at 11 and are cut to 1 one at a time while the
        /// total is over 21, so A+A+9 goes from 31 to 21 and A+K+5 from 26 to 16. Ranks below Jack
        /// add their numeric CardValue.
        /// </summary>
        private int CalculateScore(List<Card> hand)
        {
            int score = 0;
            int aces = 0;

            foreach (var card in hand)
            {
                if (card.IsFaceUp)
                {
                    if (card.CardValue == Card.Value.Ace)
                    {
                        score += 11;
                        aces++;
                    }
                    else if (card.CardValue >= Card.Value.Jack)
                    {
                        score += 10;
                    }
                    else
                    {
                        score += (int)card.CardValue;
                    }
                }
            }

            while (score > 21 && aces > 0)
            {
                score -= 10;
                aces--;
            }

            return score;
        }

        /// <summary>
        /// The balance is a double, so it is shown with the N2 two-decimal format.
        /// </summary>
        private void UpdateBalanceDisplay()
        {
            if (isLoggedIn && _currentUser != null)
            {
                UsernameText.Text = $"User: {_currentUser.Name}";
                BalanceText.Text = $"Balance: {_currentUser.HiveCoinBalance:N2} HIVE";
                UsernameText.Visibility = Visibility.Visible;
                BalanceText.Visibility = Visibility.Visible;
            }
            else
            {
                UsernameText.Visibility = Visibility.Collapsed;
                BalanceText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// History needs a logged-in user, while the leaderboard opens for anyone.
        /// </summary>
        private void HistoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoggedIn) return;
            LoadGameHistory();
            HistoryPanel.Visibility = Visibility.Visible;
        }

        private void LeaderboardButton_Click(object sender, RoutedEventArgs e)
        {
            LoadLeaderboard();
            LeaderboardPanel.Visibility = Visibility.Visible;
        }

        private void CloseHistory_Click(object sender, RoutedEventArgs e)
        {
            HistoryPanel.Visibility = Visibility.Collapsed;
        }

        private void CloseLeaderboard_Click(object sender, RoutedEventArgs e)
        {
            LeaderboardPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lists the user's ten newest rounds as text lines. Each line shows the time in the short
        /// "g" format, the result, the bet and both scores.
        /// </summary>
        private void LoadGameHistory()
        {
            if (_currentUser == null) return;

            if (dbConnection.State != System.Data.ConnectionState.Open)
                dbConnection.Open();

            var historyItems = new List<string>();

            using (var cmd = new MySqlCommand(@"
                SELECT result, bet_amount, player_score, dealer_score, created_at
                FROM bj21game_results
                WHERE user_id = @userId
                ORDER BY created_at DESC
                LIMIT 10", dbConnection))
            {
                cmd.Parameters.AddWithValue("@userId", _currentUser.Id);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        historyItems.Add($"{reader.GetDateTime("created_at"):g} - {reader.GetString("result")} " +
                                         $"(Bet: {reader.GetInt32("bet_amount")}, {reader.GetInt32("player_score")}-{reader.GetInt32("dealer_score")})");
                    }

                    // A new list is assigned on each load, so the view shows only the latest
                    // query.
                    HistoryList.ItemsSource = historyItems;
                }
            }
        }

        /// <summary>
        /// Ranks the ten highest total_won rows, numbering them 1, 2 and so on in read order. The
        /// win rate is a truncated percentage, so 2 wins in 3 games shows 66. Every stats row
        /// starts with games_played at 1.
        /// </summary>
        private void LoadLeaderboard()
        {
            if (dbConnection.State != System.Data.ConnectionState.Open)
                dbConnection.Open();

            var leaderboardItems = new List<LeaderboardEntry>();
            int rank = 1;

            using (var cmd = new MySqlCommand(@"
                SELECT u.username, s.total_won, s.games_won, s.games_played
                FROM blackjack_stats s
                JOIN users u ON u.id = s.user_id
                ORDER BY s.total_won DESC
                LIMIT 10", dbConnection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        leaderboardItems.Add(new LeaderboardEntry
                        {
                            Rank = rank++,
                            Name = reader.GetString("username"),
                            TotalWon = reader.GetDecimal("total_won"),
                            WinRate = (int)((double)reader.GetInt32("games_won") / reader.GetInt32("games_played") * 100)
                        });
                    }

                    LeaderboardList.ItemsSource = leaderboardItems;
                }
            }
        }

        /// <summary>
        /// The in-memory account for the logged-in player. The balance is a double here and is
        /// written back to the users table as one.
        /// </summary>
        public class User
        {
            public int Id { get; set; }
            public String Name { get; set; }
            public double HiveCoinBalance { get; set; }
        }

        /// <summary>
        /// One row of the leaderboard list, filled in LoadLeaderboard.
        /// </summary>
        public class LeaderboardEntry
        {
            public int Rank { get; set; }
            public string Name { get; set; }
            public decimal TotalWon { get; set; }
            public int WinRate { get; set; }
        }
    }
}
