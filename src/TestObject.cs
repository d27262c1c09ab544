/*
 * Nested serializable data asset: two scalars plus an array of Test1 records, each holding a Test2
 * and an array of Test2 float pairs.
 */
using UnityEngine;

[System.Serializable]
public class TestObject : ScriptableObject 
{
	public float value1;
	public short value2;
	public Test1[] test1;

	[System.Serializable]
	public class Test1
	{
		public Test2 test2;
		public Test2[] tests;
		public float value1;
		public short value2;
		public long value3;
		public int value4;
		
		[System.Serializable]
		public class Test2
		{
			public float value1;
			public float value2;
		}
	}
}
