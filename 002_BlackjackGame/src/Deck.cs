/*
 * Builds one card per suit and value, 52 in all, shuffles them in place and deals from the end of
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BlackjackGame
{
    public class Deck
    {
        private readonly List<Card> cards = new List<Card>();

        public Deck()
        {
            foreach (Card.Suit suit in Enum.GetValues<Card.Suit>())
                foreach (Card.Value value in Enum.GetValues<Card.Value>())
                    cards.Add(new Card(suit, value, true));
        }

        public void Shuffle()
        {
            // The span exposes the list's own storage, so the cards are reordered with no copy.
            Random.Shared.Shuffle(CollectionsMarshal.AsSpan(cards));
        }

        // Takes the top card; the hole card is drawn face down.
        public Card DrawCard(bool faceDown)
        {
            // Nothing refills the deck, so drawing from an empty deck throws.
            Card card = cards[^1];
            cards.RemoveAt(cards.Count - 1);
            card.IsFaceUp = !faceDown;
            return card;
        }
    }
}
