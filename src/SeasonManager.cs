/*
 * Holds the networked current season and loads the matching loaders. The server resolves a setting
 * (0 means by date, 1–5 a fixed season) in SetSeason and writes it to the SyncVar. Mirror then
 * calls OnSeasonChanged, which runs LoadSeason. LoadSeason compares the loaders the new season
 * needs with the static loadedSeasons list, so a loader shared by two seasons stays loaded across
 * a change between them.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class SeasonManager : NetworkBehaviour
{
	private static SeasonManager _instance;
	public SeasonLoader fall;
	public SeasonDecorationLoader halloween;
	public SeasonLoader winter;
	public SeasonDecorationLoader christmas;
	/// <summary>
	/// Starts at 0, which is no enum member, so the first LoadSeason always forces a reflection
	/// update.
	/// </summary>
	private SeasonManager.Season previousSeason;
	public static SeasonManager Instance
	{
		get
		{
			if (_instance == null)
			{
				// Looked up lazily and cached; a destroyed instance compares equal to null under
				// Unity's rules, so it is looked up again.
				_instance = Utils.FindObjectOfType<SeasonManager>();
			}
			return _instance;
		}
	}

	public static SeasonManager.Season CurrentSeason
	{
		get
		{
			return SeasonManager.Instance._currentSeason;
		}
		set
		{
			SeasonManager.Instance._currentSeason = value;
		}
	}
	public static bool IsWinter = false;

	[SyncVar(hook = "OnSeasonChanged")]
	private SeasonManager.Season _currentSeason = SeasonManager.Season.Summer;

	/// <summary>
	/// Raw setting value last passed to SetSeason, not the resolved season.
	/// </summary>
	public static int SavedSeason = -1;
	private Dictionary<SeasonManager.Season, List<ISeason>> seasons = new Dictionary<SeasonManager.Season, List<ISeason>>();
	public static List<ISeason> loadedSeasons = new List<ISeason>();
	private void Awake()
	{
		// The list is static and outlives this object, so it is emptied here before this instance
		// builds its own map.
		SeasonManager.loadedSeasons.Clear();
		// Summer has no entry, so LoadSeason treats it as an empty list and unloads everything.
		this.seasons.Add(SeasonManager.Season.Fall, new List<ISeason>
		{
			this.fall
		});
		this.seasons.Add(SeasonManager.Season.Fall_Halloween, new List<ISeason>
		{
			this.fall,
			this.halloween
		});
		this.seasons.Add(SeasonManager.Season.Winter, new List<ISeason>
		{
			this.winter
		});
		this.seasons.Add(SeasonManager.Season.Winter_Christmas, new List<ISeason>
		{
			this.winter,
			this.christmas
		});
	}

	public override void OnStartServer()
	{
		// When a saved level is about to load, the season is left for that load to set.
		if (!LevelSerializer.WillLoadLevel())
		{
			SeasonManager.SetSeason(Settings.Season);
		}
	}

	private void OnDisable()
	{
		// Walking backwards keeps the indices valid while RemoveAt shrinks the list.
		for (int i = SeasonManager.loadedSeasons.Count - 1; i >= 0; i--)
		{
			SeasonManager.loadedSeasons[i].Unload();
			SeasonManager.loadedSeasons.RemoveAt(i);
		}
	}

	public static void SetSeason(int season)
	{
		// Only the server may write the SyncVar; calls on clients are ignored.
		if (!SeasonManager.Instance.isServer)
		{
			return;
		}
		SeasonManager.Season resolvedSeason = SeasonManager.Season.Summer;
		switch (season)
		{
		case 0:
		{
			// Day-of-year check, first match wins: day 2 gives Winter_Christmas, day 40 Winter,
			// day 300 Fall_Halloween, day 320 Fall, and day 100 matches nothing and stays Summer.
			int dayOfYear = DateTime.Now.DayOfYear;
			if (dayOfYear >= 339 || dayOfYear <= 5)
			{
				resolvedSeason = SeasonManager.Season.Winter_Christmas;
			}
			else if (dayOfYear >= 334 || dayOfYear <= 59)
			{
				resolvedSeason = SeasonManager.Season.Winter;
			}
			else if (dayOfYear >= 274 && dayOfYear <= 309)
			{
				resolvedSeason = SeasonManager.Season.Fall_Halloween;
			}
			else if (dayOfYear >= 244 && dayOfYear <= 334)
			{
				resolvedSeason = SeasonManager.Season.Fall;
			}
			break;
		}
		case 1:
			resolvedSeason = SeasonManager.Season.Summer;
			break;
		case 2:
			resolvedSeason = SeasonManager.Season.Fall;
			break;
		case 3:
			resolvedSeason = SeasonManager.Season.Fall_Halloween;
			break;
		case 4:
			resolvedSeason = SeasonManager.Season.Winter;
			break;
		case 5:
			resolvedSeason = SeasonManager.Season.Winter_Christmas;
			break;
		}
		SeasonManager.CurrentSeason = resolvedSeason;
		SeasonManager.SavedSeason = season;
		// The setting is only saved when it changes and no saved level is loading.
		if (!LevelSerializer.WillLoadLevel() && Settings.Season != season)
		{
			Settings.Season = season;
		}
	}

	public static void LoadSeason()
	{
		List<ISeason> list;
		if (!SeasonManager.Instance.seasons.TryGetValue(SeasonManager.CurrentSeason, out list))
		{
			list = new List<ISeason>();
		}
		// First unloads every loaded loader the new season does not list. For Fall to
		// Fall_Halloween nothing is unloaded and only halloween is loaded.
		for (int i = SeasonManager.loadedSeasons.Count - 1; i >= 0; i--)
		{
			if (!list.Contains(SeasonManager.loadedSeasons[i]))
			{
				SeasonManager.loadedSeasons[i].Unload();
				SeasonManager.loadedSeasons.RemoveAt(i);
			}
		}
		foreach (ISeason season in list)
		{
			if (!SeasonManager.loadedSeasons.Contains(season))
			{
				season.Load();
				SeasonManager.loadedSeasons.Add(season);
			}
		}
		if (SeasonManager.Instance.previousSeason != SeasonManager.CurrentSeason)
		{
			SeasonManager.Instance.previousSeason = SeasonManager.CurrentSeason;
			// Lighting changes with the season, so reflection probes are refreshed, but only when
			// the season actually changes.
			ReflectionProbeManager.ForceReflectionUpdate();
		}
	}

	private void OnSeasonChanged(SeasonManager.Season oldSeason, SeasonManager.Season newSeason)
	{
		SeasonManager.IsWinter = (newSeason == SeasonManager.Season.Winter || newSeason == SeasonManager.Season.Winter_Christmas);
		SeasonManager.LoadSeason();
	}

	public enum Season
	{
		/// <summary>
		/// Starts at 1, so SetSeason's setting values 1–5 line up with these members.
		/// </summary>
		Summer = 1,
		Fall,
		Fall_Halloween,
		Winter,
		Winter_Christmas
	}
}
