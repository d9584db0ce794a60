/*
 * Decides when to ask the player to rate the game. Mission wins are counted until WinsToRate, at
 * which point NeedRate becomes true and NeedRateChanged fires. Answering yes or no sets DidRate,
 * which stops counting, while answering later only restarts the count. DidRate and wins are saved
 * to the server store.
 */
using System;
using UnityEngine;

public delegate void RatedDelegate(bool didRate);

public class RateGame : SaveGame.ISaveable
{
	const int WinsToRate = 10;

    private static RateGame instance
         = new RateGame();
    public static RateGame Instance { get { return instance; } }

	public bool DidRate {
		get;
		private set;
	}

	public bool NeedRate {
		get {
			return !DidRate && wins >= WinsToRate;
		}
	}

	int wins;

	public event Action NeedRateChanged = () => {};
	public event Action Rated = () => {};

	public RateGame()
	{
	}

	public void Init()
	{
		MissionsStorage.Instance.MissionWon += OnMissionWon;
	}

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		saverServer.SaveItem ("RateGame.DidRate", DidRate);
		saverServer.SaveItem ("RateGame.Wins", wins);
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
	}

	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		DidRate = loaderServer.LoadItem("RateGame.DidRate", false);

		if (loaderLocal.LoadedVersion == 26100) {
			if (DidRate) {
				// задача: только тем юзерам, которые были до обновления и нажали "ОЦЕНИТЬ"
					DidRate = false;
					// In this case the saved win count is not read, so counting restarts from zero
					// and the prompt can appear again.
					wins = 0;
			} else {
				// обычная загрузка
				wins = loaderServer.LoadItem ("RateGame.Wins", 0);
			}
		} else {
			// обычная загрузка
			wins = loaderServer.LoadItem ("RateGame.Wins", 0);
		}
	}

	private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
	{
		if (DidRate)
			return;
		
		var savedNeedRate = NeedRate;
		wins++;
		// Fires only on the false-to-true transition, for example going from 9 to 10 wins; later
		// wins keep counting without firing again.
		if (!savedNeedRate && NeedRate)
			NeedRateChanged ();
	}

	public void RateYes()
	{
		Analytics.Instance.LogEventRateGameStatus ("yes");
		DidRate = true;
		wins = 0;
		Rated ();

		SpecialQuestManager.Instance.RateGameQuest.ResetQuest ();

		Application.OpenURL(PlatformConstants.WriteReviewAddress);
	}

	public void RateNo()
	{
		Analytics.Instance.LogEventRateGameStatus ("no");
		DidRate = true;
		wins = 0;
		Rated ();

		SpecialQuestManager.Instance.RateGameQuest.ResetQuest ();
		
		HelpShiftHandler.Instance.ShowConversationDialog ("Rate");
	}

	/// <summary>
	/// DidRate stays false, so NeedRate turns true again after another WinsToRate wins.
	/// </summary>
	public void RateLater()
	{
		Analytics.Instance.LogEventRateGameStatus ("later");
		wins = 0;
		Rated ();

		SpecialQuestManager.Instance.RateGameQuest.ResetQuest ();
	}
}
