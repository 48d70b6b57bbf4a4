/*
 * Exercises UndoHistory directly. Steps are added with Push and grouped with BeginGroup and
 * EndGroup. They are removed one at a time with Pop, or a whole group at a time with TakeGroup.
 * Each test builds a short history and checks which steps come back and in what order, including
 * after the capacity is reached, after Reset and after single-step undos.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace App.Tests
{
    public class UndoHistoryTests
    {
        /// <summary>
        /// Turns the two linked lists from TakeGroup into arrays: the steps, and in the same order
        /// the third value of each push, which the tests call colours.
        /// </summary>
        private static UndoHistory.Delta[] Take(UndoHistory history, out int[] colours)
        {
            LinkedList<UndoHistory.Delta> deltas;
            LinkedList<int> values;
            history.TakeGroup(out deltas, out values);
            colours = values.ToArray();
            return deltas.ToArray();
        }

        /// <summary>
        /// The first value is pushed before BeginGroup and the rest inside it, with x and the third
        /// value equal, so one list checks both outputs.
        /// </summary>
        private static void Group(UndoHistory history, params int[] xs)
        {
            history.Push(xs[0], 0, xs[0]);
            history.BeginGroup();
            foreach (int x in xs.Skip(1))
            {
                history.Push(x, 0, x);
            }
            history.EndGroup();
        }

        [Fact]
        public void GroupRunsFromItsStartToTheNewestStepNewestFirst()
        {
            UndoHistory history = new UndoHistory(100);
            history.Push(1, 1, 11);
            Group(history, 2, 3, 4);
            int[] colours;
            UndoHistory.Delta[] deltas = Take(history, out colours);
            // Group(2,3,4) pushes 2 outside the group, yet TakeGroup returns 4,3,2. The group
            // therefore reaches back to the step pushed just before BeginGroup, and step 1 stays
            // behind for Pop.
            Assert.Equal(new[] { 4, 3, 2 }, deltas.Select(d => d.X).ToArray());
            Assert.Equal(new[] { 4, 3, 2 }, colours);

            int x, y, z;
            Assert.True(history.Pop(out x, out y, out z));
            Assert.Equal(11, z);
            Assert.False(history.Pop(out x, out y, out z));
            // On an empty history, Pop returns false and sets z to -1.
            Assert.Equal(-1, z);
            Assert.Empty(Take(history, out colours));
        }

        [Fact]
        public void ReachingCapacityTrimsWholeOldGroupsButKeepsTheNewest()
        {
            UndoHistory history = new UndoHistory(4);
            Group(history, 1, 2);
            Group(history, 3, 4);
            int[] colours;
            // Four steps reach capacity 4, which drops the older group 1,2 whole. After taking
            // 4,3, neither TakeGroup nor Pop finds anything.
            Assert.Equal(new[] { 4, 3 }, Take(history, out colours).Select(d => d.X).ToArray());
            Assert.Empty(Take(history, out colours));
            int x, y, z;
            Assert.False(history.Pop(out x, out y, out z));

            Group(history, 1, 2, 3, 4, 5, 6);
            // One group of six steps comes back whole even though it exceeds capacity 4.
            Assert.Equal(6, Take(history, out colours).Length);
        }

        [Fact]
        public void GroupWhoseStartWasUndoneStepByStepGivesWayToTheOneBefore()
        {
            UndoHistory history = new UndoHistory(100);
            Group(history, 1, 2);
            Group(history, 3, 4);
            int x, y, z;
            history.Pop(out x, out y, out z);
            history.Pop(out x, out y, out z);
            int[] colours;
            // The two Pops undo steps 4 and 3, which empties the newest group, so TakeGroup falls
            // back to the earlier group 2,1.
            Assert.Equal(new[] { 2, 1 }, Take(history, out colours).Select(d => d.X).ToArray());
        }

        [Fact]
        public void ResetForgetsStepsAndGroups()
        {
            UndoHistory history = new UndoHistory(100);
            Group(history, 1, 2);
            history.Reset();
            int[] colours;
            Assert.Empty(Take(history, out colours));
            int x, y, z;
            Assert.False(history.Pop(out x, out y, out z));
        }

        [Fact]
        public void TrimmingAtCapacityKeepsGroupsWhoseStepsWereShiftedOrUndone()
        {
            UndoHistory history = new UndoHistory(4);
            history.Push(1, 0, 1);
            history.BeginGroup();
            history.Push(2, 0, 2);
            history.EndGroup();
            history.BeginGroup();
            history.Push(3, 0, 3);
            history.EndGroup();
            history.Push(4, 0, 4);
            int[] colours;
            // The second group starts at step 2, pushed before its BeginGroup, and runs to the
            // newest step, taking in 4, pushed after EndGroup. So 4,3,2 comes back after capacity
            // 4 is reached.
            Assert.Equal(new[] { 4, 3, 2 }, Take(history, out colours).Select(d => d.X).ToArray());

            history = new UndoHistory(6);
            Group(history, 1, 2, 3);
            int x, y, z;
            history.Pop(out x, out y, out z);
            Group(history, 4, 5, 6);
            history.Push(7, 0, 7);
            // After Pop undoes step 3, steps 1,2,4,5,6,7 fill capacity 6. The newest group starts
            // at 4 and takes in 7.
            Assert.Equal(new[] { 7, 6, 5, 4 }, Take(history, out colours).Select(d => d.X).ToArray());
        }
    }
}
