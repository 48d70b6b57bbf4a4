using System;
using System.Collections.Generic;

namespace App
{
	public class UndoHistory
	{
		public UndoHistory( int maxSteps )
		{
			capacity = maxSteps;
			steps = new LinkedList< Step >();
			spans = new LinkedList< Span >();
		}

		// 履歴をすべて捨てる。
		public void Reset()
		{
			steps.Clear();
			spans.Clear();
		}
	
		// 新しい手順を登録
		public void Push( int x, int y, int z )
		{
			Step step = new Step();
			step.X = x;
			step.Y = y;
			step.Z = z;
			steps.AddLast( step );

			// Trims whole groups from the front once the step count reaches capacity, but always
			// keeps the newest group, so the history can still grow past capacity.
			while ( steps.Count >= capacity && spans.Count > 1 )
			{
				Span oldest = spans.First.Value;
				LinkedListNode< Step > node = steps.First;
				// Drops every step up to the oldest group's end, and the end itself unless the next
				// group starts on it; a group never closed by EndGroup has a null End, so this walk
				// would run past the last step.
				while ( node.Value != oldest.End )
				{
					node = node.Next;
					steps.RemoveFirst();
				}
				if ( spans.First.Next.Value.Start != oldest.End ) steps.RemoveFirst();
				spans.RemoveFirst();
			}
		}

		// 最新の手順を取得して削除
		public bool Pop( out int x, out int y, out int z )
		{
			x = 0;
			y = 0;
			// A Z of -1 with a false return marks an empty history.
			z = -1;
			if ( steps.First == null ) return false;

			Step top = steps.Last.Value;
			steps.RemoveLast();
			// A group whose start is taken is gone, and one whose end is taken now ends one step
			// earlier, so every group's ends stay in the list.
			while ( spans.Last != null && spans.Last.Value.Start == top ) spans.RemoveLast();
			if ( spans.Last != null && spans.Last.Value.End == top ) spans.Last.Value.End = steps.Last.Value;
			z = top.Z;
			x = top.X;
			y = top.Y;

			return true;
		}	

		// グループの開始を記録
		public void BeginGroup()
		{
			Span span = new Span();
			// The group starts at the step already on top, so at least one Push must come before
			// BeginGroup.
			span.Start = steps.Last.Value;
			span.End = null;
			spans.AddLast( span );
		}

		// グループの終了を記録
		public void EndGroup()
		{
			// Closes the newest group at the current top step; a call with no open group or no
			// steps throws.
			spans.Last.Value.End = steps.Last.Value;
		}

		// 最後のグループを取り出す
		public void TakeGroup( out LinkedList< Delta > deltas, out LinkedList< int > values )
		{
			deltas = new LinkedList< Delta >();
			values = new LinkedList< int >();
			if ( spans.First == null ) return;

			Span newest = spans.Last.Value;
			spans.RemoveLast();			

			LinkedListNode< Step > node = steps.Last;
			if ( node == null ) return;
			while ( node != null )
			{
				if ( node.Value == newest.Start ) break;
				node = node.Previous;
			}
			// The start step was trimmed away, so this group is dropped and the one before it is
			// taken instead.
			if ( node == null )
			{
				TakeGroup( out deltas, out values );
				return;
			}

			// Collects from the group's start to the newest step, with the newest first in both
			// lists, so undo runs in reverse order.
			while ( node != null )
			{
				Delta delta;
				delta.X = node.Value.X;
				delta.Y = node.Value.Y;
				deltas.AddFirst( delta );
				values.AddFirst( node.Value.Z );
				node = node.Next;
			}

			int x, y, z;
			// Pops one step per collected delta, which removes exactly the steps just returned.
			foreach ( Delta taken in deltas )
			{
				Pop( out x, out y, out z );
			}
		}

		private class Step
		{
			public Step()
			{

			}
			public int X;
			public int Y;
			public int Z;
		}

		private class Span
		{
			public Span()
			{

			}
			public Step Start;
			public Step End;
		}

		public struct Delta
		{
			public int X;
			public int Y;
		}

		private LinkedList< Step > steps;
		private LinkedList< Span > spans;
		private int capacity = 250000;
	}
}
