/*
 * Pairs a quest reward with the inclusive span of positions that earns it, with both parsed from
 * strings.
 */
using System;

public class WeeklyEventReward
{
	public QuestReward Reward { get; private set; }
	public Range PositionsForReward { get; private set; }

	public static WeeklyEventReward Parse(string range, string reward)
	{
		var wer = new WeeklyEventReward();
		wer.PositionsForReward = Range.Parse(range);
		wer.Reward = QuestReward.Parse(reward, null);
		return wer;
	}

	public class Range
	{
		public int MinValue { get; private set; }
		public int MaxValue { get; private set; }

		/// <summary>
		/// Needs exactly two parts split on '-', so "1-10" gives 1 to 10. A single number throws
		/// FormatException, and minus signs are read as separators.
		/// </summary>
		public static Range Parse(string s)
		{
			var range = new Range();
			var tokens = s.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
			switch (tokens.Length)
			{
				case 2:
					range.MinValue = Convert.ToInt32(tokens[0]);
					range.MaxValue = Convert.ToInt32(tokens[1]);
					break;
				default:
					throw new FormatException(string.Format("String: {0}", s));
			}
			return range;
		}

		public bool IsValueInRange(int value)
		{
			return MinValue <= value && value <= MaxValue;
		}
	}
}
