/*
 * Holds questionnaire results in static fields. A Questionnaire's data list stays null until Init,
 * which clears every field and gives it a new empty list. psychTests is an untyped ArrayList.
 */
using System.Collections;

public class TestData
{
	public struct Questionnaire
	{
		public string testName;
		public string userName;
		public string finishTime;
		public int userAge;
		public char userSex;
		public ArrayList data;
		public int COG;
		public int SOM;

		public void Init()
		{
			testName = string.Empty;
			userName = string.Empty;
			finishTime = string.Empty;
			userAge = 0;
			userSex = '\0';
			data = new ArrayList();
			COG = 0;
			SOM = 0;
		}
	}

	public static TestData.Questionnaire psychTest = new TestData.Questionnaire();

	public static ArrayList psychTests = new ArrayList();
}
