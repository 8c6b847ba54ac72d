/*
 * Uses xUnit to check Deck and Card. It checks that a shuffled deck deals every suit and value
 * pair once and that DrawCard sets the face as asked. It also checks that the image paths resolve
 * to files in the source tree and that the enum numbers fit the ranges the score code reads.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BlackjackGame;
using Xunit;

namespace BlackjackGame.Tests
{
    public class DeckTests
    {
        [Fact]
        public void ShuffledDeckDealsFiftyTwoDistinctCardsOnceEach()
        {
            var deck = new Deck();
            deck.Shuffle();

            // Exactly 52 draws empty the deck, and a 53rd would throw.
            var drawn = Enumerable.Range(0, 52).Select(_ => deck.DrawCard(false)).ToList();

            // 52 distinct pairs from 52 draws mean no card repeats and none is missing.
            Assert.Equal(52, drawn.Select(c => (c.CardSuit, c.CardValue)).Distinct().Count());
            Assert.Equal(4, drawn.Select(c => c.CardSuit).Distinct().Count());
            Assert.All(drawn.GroupBy(c => c.CardSuit), suit => Assert.Equal(13, suit.Count()));
        }

        [Fact]
        public void DrawCardTurnsTheCardAsAsked()
        {
            var deck = new Deck();
            deck.Shuffle();

            Card hole = deck.DrawCard(true);
            Card up = deck.DrawCard(false);

            Assert.False(hole.IsFaceUp);
            Assert.True(hole.FaceDownVisibility);
            Assert.True(up.IsFaceUp);
            Assert.False(up.FaceDownVisibility);
            // Each picture named is one of the placeholders built into the game.
            Assert.True(File.Exists(ImageFile(hole)), hole.CurrentCardImage);
            Assert.True(File.Exists(ImageFile(up)), up.CurrentCardImage);
            // The hole card maps to Back.png and the up card to a named face image, so their paths
            // must differ.
            Assert.NotEqual(ImageFile(hole), ImageFile(up));
        }

        /// <summary>
        /// CallerFilePath supplies this test file's path at compile time, so images are found under
        /// ../src whatever the working directory. Stripping the pack prefix leaves
        /// Images/&lt;name&gt;.png.
        /// </summary>
        private static string ImageFile(Card card, [CallerFilePath] string here = "") =>
            Path.Combine(Path.GetDirectoryName(here)!, "..", "src", card.CurrentCardImage.Replace("pack://application:,,,/", ""));

        [Fact]
        public void CardValuesFitWhatCalculateScoreReads()
        {
            var pips = new[] { Card.Value.Two, Card.Value.Three, Card.Value.Four, Card.Value.Five, Card.Value.Six,
                               Card.Value.Seven, Card.Value.Eight, Card.Value.Nine, Card.Value.Ten };
            // Two through Ten must run 2 to 10 in order, so (int)Ten is 10.
            Assert.Equal(Enumerable.Range(2, 9), pips.Select(v => (int)v));
            Assert.All(pips, v => Assert.True(v < Card.Value.Jack));
            Assert.All(new[] { Card.Value.Jack, Card.Value.Queen, Card.Value.King }, v => Assert.True(v >= Card.Value.Jack));
        }
    }
}
