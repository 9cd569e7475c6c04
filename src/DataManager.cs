/*
 * Keeps a single lazily created PlayerData in memory, saves it with BinaryFormatter to a file
 * under Unity's persistent data path, and exposes its fields through pass-through properties. The
 * first read of Instance runs Setup, which loads the file if it exists; if that yields nothing,
 * Setup builds defaults and writes them straight back. Changes made through the properties stay in
 * memory until InvalidateData rewrites the whole file, which MakePro and SubmitTopScore do.
 * Tutorial, rating and continue flags live in PlayerPrefs instead. Loading goes through a binder
 * that admits only the save types, primitives and arrays of them.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class DataManager
{

	public event Action OnSetupComplete;

	private string fileKeyPath;

	private PlayerData playerData;

	public bool HasData
	{
		get { return playerData.HasData; }
		set { playerData.HasData = value; }
	}

	public PlayerSquare[,] PlayerBoard
	{
		get { return playerData.PlayerBoard; }
	}

	public ResultShape[] CurrentResultsIndexes
	{
		get { return playerData.CurrentResultShapes; }
		set { playerData.CurrentResultShapes = value; }
	}

	public float CurrentScore
	{
		get { return playerData.CurrentScore; }
		set { playerData.CurrentScore = value; }
	}

	public float TopScore
	{
		get { return playerData.TopScore; }
		set { playerData.TopScore = value; }
	}

	public int Credits
	{
		get { return playerData.Credits; }
		set { playerData.Credits = value; }
	}

	public PlayerData PlayerData
	{
		get
		{
			return playerData;
		}

		set
		{
			playerData = value;
		}
	}

	public bool HasPromo
	{
		get { return playerData.HasPromo; }
		set { playerData.HasPromo = value; }
	}

	public bool Initialized { get { return initialized; } }

	static DataManager instance;

	bool initialized;

	public static DataManager Instance
	{
		get
		{
			if (instance == null)
				instance = new DataManager();

			return instance;
		}
	}

	/// <summary>
	/// Kept only in memory. IsPro is also true whenever the saved HasPromo is set.
	/// </summary>
	bool isPro = false;

	public bool IsPro
	{
		get
		{
			return (isPro || HasPromo);
		}
		set
		{
			isPro = value;
		}
	}

	public static bool HasSeenTutorial
	{
		set
		{
			PlayerPrefs.SetInt("hasSeenTutorial", value == true ? 1 : 0);
			PlayerPrefs.Save();
		}
		get
		{
			return PlayerPrefs.GetInt("hasSeenTutorial", 0) == 1;
		}
	}

	private DataManager()
	{
		Setup();
	}

	private void Setup()
	{
		// Every save and load uses this one path, so InvalidateData depends on Setup having run
		// first.
		fileKeyPath = Application.persistentDataPath + "/info.dat";

		if (File.Exists(fileKeyPath))
		{
			readData(fileKeyPath);
		}

		// Null either when no file exists or when readData failed: it swallows type-load,
		// serialization and argument errors and ignores a result of any other type. A failed load
		// therefore overwrites the file with defaults.
		if (playerData == null)
		{
			InitializePlayerLvlData();
			InvalidateData();
		}

		initialized = true;

		if (OnSetupComplete != null)
			OnSetupComplete();

	}

	void InitializePlayerLvlData()
	{
		playerData = new PlayerData();
		playerData.Credits = 0;
		// Unlocking indexes 0 and 1 requires ThemesCount to be at least 2.
		playerData.UnlockedThemes = new bool[ThemeManager.Instance.ThemesCount];
		playerData.UnlockedThemes[0] = true;
		playerData.UnlockedThemes[1] = true;

		playerData.PlayerBoard = new PlayerSquare[GameController.NO_SQUARES, GameController.NO_SQUARES];
		for (int i = 0; i < GameController.NO_SQUARES; i++)
		{
			for (int j = 0; j < GameController.NO_SQUARES; j++)
			{
				// PlayerBoard reads playerData.PlayerBoard, so this only works after the board was
				// assigned above.
				PlayerBoard[i, j] = new PlayerSquare();
				PlayerBoard[i, j].CurrentColorIndex = -1;
				PlayerBoard[i, j].Credits = 0;
			}
		}

		// Holds patternsCount entries, all null until the game fills them.
		playerData.CurrentResultShapes = new ResultShape[GameLogic.patternsCount];
	}

	public void PlayLevel()
	{
		playerData.CurrentScore = 0;
	}

	public void MakePro()
	{
		playerData.HasPro = true;
		InvalidateData();
	}

	public bool HasPro()
	{
		return playerData.HasPro;
	}

	public void InvalidateData()
	{
		writeData(fileKeyPath);
	}

	public string GetPlayerDataToString()
	{
		try
		{
			// MemoryStream.ToArray still works after the stream is closed, so the bytes can be
			// read below. Any failure returns null.
			MemoryStream memoryStream = new MemoryStream();
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			using (memoryStream)
			{
				binaryFormatter.Serialize(memoryStream, playerData);
				memoryStream.Close();
			}
			return Convert.ToBase64String(memoryStream.ToArray());
		}
		catch
		{
			return null;
		}
	}

	public byte[] PlayerDataToBytes()
	{
		try
		{
			MemoryStream memoryStream = new MemoryStream();
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			using (memoryStream)
			{
				binaryFormatter.Serialize(memoryStream, playerData);
				memoryStream.Close();
			}
			return memoryStream.ToArray();
		}
		catch
		{
			return null;
		}
	}

	public void CheckExtras()
	{
	}

	private void writeData(string path)
	{
		// FileMode.Create truncates an existing file, so each write replaces the whole save.
		using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(stream, playerData);
			stream.Close();
		}
	}

	private void readData(string path)
	{
		using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
		{
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new PlayerDataBinder();
				var pData = formatter.Deserialize(stream);

				// Exact type match, so a null result is not accepted and playerData keeps its
				// previous value.
				if (pData.GetType() == typeof(PlayerData))
				{
					playerData = (PlayerData)pData;
				}

			}

			catch (TypeLoadException exc)
			{

			}

			catch (System.Runtime.Serialization.SerializationException exc)
			{

			}

			catch (ArgumentException exc)
			{

			}
			finally
			{
				stream.Close();
			}
		}
	}

	public void SubmitTopScore()
	{
		// Acts only on a strictly higher score. With top 120 and current 150, top becomes 150, the
		// file is saved and the score is reported. With current 120, nothing happens.
		if (playerData.TopScore < playerData.CurrentScore)
		{
			playerData.TopScore = playerData.CurrentScore;
			InvalidateData();

			// Submit leaderboard score
			SubmitToLeaderBoad();
		}
	}

	public void SubmitToLeaderBoad()
	{
		// When not logged in, the score is not reported and is not queued for later.
		if (LeaderBoardHandler.Instance.IsLoggedIn)
		{
			LeaderBoardHandler.Instance.ReportScore(playerData.TopScore);
		}


	}

	public int GetCurrentTime()
	{
		// Whole seconds since the reference instant, with fractions truncated, so 1.7 s gives 1.
		TimeSpan span = DateTime.UtcNow - new DateTime(1970, 1, 1);
		return (int)span.TotalSeconds;
	}

	public static bool HasRateFlag()
	{
		return PlayerPrefs.GetInt("hasRated", 0) == 1;
	}

	public static void SetRateFlag(bool hasrated)
	{
		PlayerPrefs.SetInt("hasRated", hasrated == true ? 1 : 0);
		PlayerPrefs.Save();
	}

	public static int ContinuedIndex
	{
		set { PlayerPrefs.SetInt("hasCont", value); }
		get { return PlayerPrefs.GetInt("hasCont", 0); }
	}

	/// <summary>
	/// First matches the listed types by full name, ignoring the assembly. Anything else is
	/// resolved, stripped of array ranks and accepted only if its element type is primitive or
	/// listed. For example, System.Boolean[] passes, while an unresolvable or other type throws,
	/// and readData catches that.
	/// </summary>
	sealed class PlayerDataBinder : SerializationBinder
	{
		static readonly Type[] allowedTypes = { typeof(PlayerData), typeof(PlayerSquare), typeof(ResultItem), typeof(ResultShape) };

		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach (Type allowed in allowedTypes)
			{
				if (allowed.FullName == typeName)
					return allowed;
			}

			Type type = Type.GetType(typeName + ", " + assemblyName);
			Type elementType = type;
			while (elementType != null && elementType.IsArray)
				elementType = elementType.GetElementType();

			if (elementType == null || !(elementType.IsPrimitive || Array.IndexOf(allowedTypes, elementType) >= 0))
				throw new SerializationException("Unexpected type in save data.");

			return type;
		}
	}
}

/// <summary>
/// BinaryFormatter stores these private fields, so renaming or removing one changes which saved
/// files can be read.
/// </summary>
[Serializable]
public class PlayerData
{
	bool hasPro = false;

	bool seenTutorial;

	bool hasData;

	private float topScore;

	private float currentScore;

	int credits;

	bool[] unlockedThemes;

	/// <summary>
	/// Lets files saved without this field load, leaving it false.
	/// </summary>
	[OptionalField]
	bool hasPromo = false;

	public bool HasPromo
	{
		get { return hasPromo; }
		set { hasPromo = value; }
	}

	public int Credits
	{
		get { return credits; }
		set { credits = value; }
	}

	public bool[] UnlockedThemes
	{
		get { return unlockedThemes; }
		set { unlockedThemes = value; }
	}

	public bool SeenTutorial
	{
		get { return seenTutorial; }
		set { seenTutorial = value; }
	}

	public bool HasData
	{
		get { return hasData; }
		set { hasData = value; }
	}

	private PlayerSquare[,] playerBoard;

	public ResultShape[] CurrentResultShapes
	{
		get { return currentResultShapes; }
		set { currentResultShapes = value; }
	}

	private ResultShape[] currentResultShapes;

	public PlayerSquare[,] PlayerBoard
	{
		get { return playerBoard; }
		set { playerBoard = value; }
	}

	public float CurrentScore
	{
		get { return currentScore; }
		set { currentScore = value; }
	}

	public float TopScore
	{
		get { return topScore; }
		set { topScore = value; }
	}

	public bool HasPro
	{
		get { return hasPro; }
		set { hasPro = value; }
	}
}

[Serializable]
public class PlayerSquare
{
	bool completed;

	/// <summary>
	/// Lets older files without this field load, leaving it 0.
	/// </summary>
	[OptionalField]
	int credits;

	/// <summary>
	/// The -1 initializer applies only to newly constructed squares. Deserialized ones take the
	/// stored value.
	/// </summary>
	int currentColorIndex = -1;

	public int Credits
	{
		get { return credits; }
		set { credits = value; }
	}

	public bool Completed
	{
		get { return completed; }
		set { completed = value; }
	}

	public int CurrentColorIndex
	{
		get { return currentColorIndex; }
		set { currentColorIndex = value; }
	}
}

[Serializable]
public class ResultItem
{
	int currentColorIndex = -1;

	public ResultItem()
	{

	}

	public ResultItem(int currentColorIndex)
	{
		this.currentColorIndex = currentColorIndex;
	}

	public int CurrentColorIndex
	{
		get { return currentColorIndex; }
		set { currentColorIndex = value; }
	}
}

/// <summary>
/// The parameterless constructor leaves Items null.
/// </summary>
[Serializable]
public class ResultShape
{
	ResultItem[] items;
	int index;

	public ResultShape()
	{

	}

	public ResultShape(ResultItem[] items, int index)
	{
		this.items = items;
		this.index = index;
	}

	public int Index
	{
		get { return index; }
		set { index = value; }
	}

	public ResultItem[] Items
	{
		get { return items; }
		set { items = value; }
	}
}
