namespace BlackjackGame
{
    public class Card
    {
        public enum Suit { Hearts, Diamonds, Clubs, Spades }

        // Two..Ten carry their pip value; CalculateScore counts Jack and above as 10.
        public enum Value { Two = 2, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King, Ace }

        public Card(Suit suit, Value value, bool isFaceUp)
        {
            CardSuit = suit;
            CardValue = value;
            IsFaceUp = isFaceUp;
        }

        public Suit CardSuit { get; }
        public Value CardValue { get; }
        public bool IsFaceUp { get; set; }

        public string CurrentCardImage => IsFaceUp
            ? $"pack://application:,,,/Images/{CardValue}_of_{CardSuit}.png"
            : "pack://application:,,,/Images/Back.png";

        // True while the card lies face down: the gray back overlay shows then.
        public bool FaceDownVisibility => !IsFaceUp;
    }
}
