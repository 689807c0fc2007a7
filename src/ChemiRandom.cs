namespace Chemi
{
	/// <summary>
	/// The match's shared random generator: every client seeded with the same seed (InitRandom) draws
	/// the same numbers in the same order.
	/// </summary>
	public static class Random
	{
		static System.Random random = new System.Random();

		public static void InitRandom(int seed)
		{
			random = new System.Random(seed);
		}

		// min included, max excluded; min when the range is empty.
		public static int Range(int min, int max)
		{
			return max <= min ? min : random.Next(min, max);
		}

		// Both ends included.
		public static float Range(float min, float max)
		{
			return min + (float)random.NextDouble() * (max - min);
		}
	}
}
