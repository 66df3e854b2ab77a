using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using Scavenger;
using UnityEngine.UI;

// The world has territory, great powers, tick, and the map. 
public class World : MonoBehaviour
{
	// A counter to record how many unnatural deaths have occured 
	public int unnaturalDeaths;
	// The current year. 
	public int year = 2001;
	// If the simulation is timetravelling not 
	public bool inPast = true;
	// A list of all the great powers in the game 
	public List<GreatPower> greatPowers = new List<GreatPower>();
	// A list of all the territories in the game 
	public List<Territory> territories = new List<Territory>();
	// A random number generator to be used for all world events - this way the world will play out deterministically 
	// we initialize it with 42 so the we get the same RNG everytime. 
	public Scavenger.Random random = new Scavenger.Random(42);
	// The total population of the world 
	public int totalPopulation = 0;
	// The total armies of the world 
	public int totalArmies = 0;
	// The total territories that do not end upbelonging to any Great Power 
	public int independentTerritories = 0;
	// The 'misc' CSV file that specifies the territories and their starting power
	public TextAsset territoryCsv;
	// The articles file 
	public TextAsset articlesCsv;
	// The parent of the transforms of the territory objects so that we can find their instances of script at runtime 
	public GameObject territorySpritesParent;
	// A list of all the instances of script to modify the colour of their non-transparent pixels to match their territory owner's colour 
	public List<TerritoryVisual> territoryVisuals = new List<TerritoryVisual>();
	// The year label 
	public UILabel yearLabel;
	// The slider that specifies the time travel year 
	public UISlider slider;
	// The list of articles that have been generated so far 
	public List<Article> articles = new List<Article>();
	public Dictionary<string, List<string>> articlesText = new Dictionary<string, List<string>>();
	// The articleviewer script object
	public ArticleViewer articleViewer;
	//The list of changes we need to do to globals 
	public List<Change> changes = new List<Change>();
	//The death label 
	public UILabel deathLabel;
	//if the setYear function is still sliding 
	public bool sliding = false;
	/// <summary>
	/// This default is overwritten when the 2000 period ends.
	/// </summary>
	public string ending = "ctulhu";

	/// <summary>
	/// Changes take effect only in Reset, so a new change shows up after the next replay from 1900.
	/// </summary>
	public void AddChange(string change, float amount, string target)
	{
		Change ch = new Change();
		ch.change = change;
		ch.amount = amount;
		ch.target = target;
		changes.Add(ch);
	}

	/// <summary>
	/// Initialization 
	/// </summary>
	public void Start()
	{
		// Reset the fields, initialize them. 
		Reset();
		// Reset already sets the year to 1900, so no ticks run here; this paints the map and
		// clears sliding.
		SetYear(1900);
	}

	/// <summary>
	/// Resets the world generation - clears all the lists and creates new instances of all of the objects. 
	/// </summary>
	public void Reset()
	{
		if (articlesText.Count == 0)
		{
			// Article rows end in a literal "x" followed by a newline, so plain newlines may
			// appear inside a row; element 0 is the header and is skipped.
			string[] rows = articlesCsv.text.Split(new string[] { "x\n" }, StringSplitOptions.None);
			for (int i = 1; i < rows.Length; i++)
			{
				var fields = SplitCsvLine(rows[i]).ToList();
				if (fields.Count > 0 && fields[0] != string.Empty)
				{
					// Rows are padded to 8 fields because AddArticle reads indexes 2 to 7; a
					// duplicate id in column 0 makes Add throw.
					while (fields.Count < 8)
					{
						fields.Add(string.Empty);
					}
					articlesText.Add(fields[0], fields);
				}
			}
		}
		// Destroy all the existing objects 
		foreach (GreatPower gp in greatPowers.ToArray())
		{
			Destroy(gp);
		}
		// Destroy all the existing objects 
		foreach (Territory t in territories.ToArray())
		{
			Destroy(t);
		}
		unnaturalDeaths = 0;
		totalArmies = 0;
		totalPopulation = 0;
		// Reseeding on every Reset makes a replay from 1900 reproduce the same timeline, which is
		// what lets the slider move backwards.
		random = new Scavenger.Random(42);
		greatPowers.Clear();
		territories.Clear();
		territoryVisuals.Clear();
		articles.Clear();
		// The year must be 1900 before CheckEvents("start"), since article s0 is only added in
		// that year.
		year = 1900;

		// Initialize the information about the great powers, like their name, how likely they are make acquire territory, the color they appear in the sim, how much they tax by attacking 

		GreatPower power = ScriptableObject.CreateInstance<GreatPower>();
		power.name = "Germania";
		power.expansionPersonality = ExpansionPersonality.Economic;
		greatPowers.Add(power);
		power.color = new Color(1, 0.6f, 0);
		power.taxRate = 0.15f;
		power.world = this;
		GreatPower germania = power;

		power = ScriptableObject.CreateInstance<GreatPower>();
		power.name = "Hisfrancia";
		power.expansionPersonality = ExpansionPersonality.Economic;
		greatPowers.Add(power);
		power.color = Color.yellow;
		power.taxRate = 0.15f;
		power.world = this;
		GreatPower hisfrancia = power;

		power = ScriptableObject.CreateInstance<GreatPower>();
		power.name = "Great Brittain";
		power.expansionPersonality = ExpansionPersonality.Opportunistic;
		greatPowers.Add(power);
		power.color = Color.blue;
		power.taxRate = 0.15f;
		power.world = this;
		GreatPower greatBritain = power;

		power = ScriptableObject.CreateInstance<GreatPower>();
		power.name = "USA";
		power.expansionPersonality = ExpansionPersonality.Opportunistic;
		greatPowers.Add(power);
		power.color = Color.cyan;
		power.taxRate = 0.1f;
		power.world = this;
		GreatPower usa = power;

		power = ScriptableObject.CreateInstance<GreatPower>();
		power.name = "China";
		power.expansionPersonality = ExpansionPersonality.Isolationalist;
		greatPowers.Add(power);
		power.color = Color.red;
		power.taxRate = 0.1f;
		power.world = this;
		GreatPower china = power;

		power = ScriptableObject.CreateInstance<GreatPower>();
		power.name = "Russia";
		power.expansionPersonality = ExpansionPersonality.Militaristic;
		greatPowers.Add(power);
		power.color = Color.gray;
		power.taxRate = 0.15f;
		power.world = this;
		GreatPower russia = power;



		// US
		usa.relations.Add(usa, 0f);
		usa.relations.Add(russia, -0.8f); //usa v russia
		usa.relations.Add(china, 0.25f);
		usa.relations.Add(greatBritain, 0.25f);
		usa.relations.Add(hisfrancia, 0.25f);
		usa.relations.Add(germania, 0f);
		usa.awakenedPublicOpinion = -0.6f;
		// Russia
		russia.relations.Add(usa, -0.8f);
		russia.relations.Add(russia, 0f);
		russia.relations.Add(china, 0.25f);
		russia.relations.Add(greatBritain, 0.25f);
		russia.relations.Add(hisfrancia, -0.25f);
		russia.relations.Add(germania, -0.25f);
		russia.awakenedPublicOpinion = -0.25f;
		// China
		china.relations.Add(usa, 0.25f);
		china.relations.Add(russia, 0.25f);
		china.relations.Add(china, 0f);
		china.relations.Add(greatBritain, -0.25f);
		china.relations.Add(hisfrancia, 0f);
		china.relations.Add(germania, 0f);
		china.awakenedPublicOpinion = -0.25f;
		// Germania
		germania.relations.Add(usa, 0.25f);
		germania.relations.Add(russia, -0.25f);
		germania.relations.Add(china, 0f);
		germania.relations.Add(greatBritain, 0f);
		germania.relations.Add(hisfrancia, -0.6f);
		germania.relations.Add(germania, 0f);
		germania.awakenedPublicOpinion = 0.3f;
		// Hisfrancia
		hisfrancia.relations.Add(usa, 0.25f);
		hisfrancia.relations.Add(russia, 0f);
		hisfrancia.relations.Add(china, 0f);
		hisfrancia.relations.Add(greatBritain, -0.25f);
		hisfrancia.relations.Add(hisfrancia, 0f);
		hisfrancia.relations.Add(germania, -0.6f);
		hisfrancia.awakenedPublicOpinion = 0.25f;
		// Great Brittain
		greatBritain.relations.Add(usa, 0.25f);
		greatBritain.relations.Add(russia, 0.25f);
		greatBritain.relations.Add(china, -0.25f);
		greatBritain.relations.Add(greatBritain, 0f);
		greatBritain.relations.Add(hisfrancia, -0.25f);
		greatBritain.relations.Add(germania, 0f);



		// Reads the territory file supplied 
		string[] lines = territoryCsv.text.Split('\n');

		// The territory ids by name so that we can easily map the borders later. Just a hash map in code. 
		Dictionary<int, Territory> territoryIds = new Dictionary<int, Territory>();

		// Create the list of territories, with their initial population, growth, resources, tech level, national army and great power
		for (int i = 1; i < lines.Length; i++)
		{
			List<string> fields = SplitCsvLine(lines[i]).ToList();
			if (fields[0] == string.Empty)
				continue;
			Territory territory = ScriptableObject.CreateInstance<Territory>();
			territory.id = Convert.ToInt32(fields[0]);
			territory.name = fields[1];
			territory.population = Convert.ToInt32(fields[4]);
			// The growth column is divided by 10 and resources multiplied by 10000: "0.5" gives
			// 0.05 growth and "3" gives 30000 resources.
			territory.populationGrowth = (float)Convert.ToDouble(fields[5]) / 10;
			territory.resources = Convert.ToInt32(fields[6]) * 10000;
			territory.techLevel = Convert.ToInt32(fields[7]);
			territory.nationalArmyRate = (float)Convert.ToDouble(fields[9]);
			territoryIds[territory.id] = territory;
			territory.world = this;
			territories.Add(territory);
			if (territory.name == "Central Europe")
			{
				territory.awakened = 1;
			}
			// Add the great power
			if (fields.Count >= 11 && fields[10] != string.Empty)
			{
				foreach (GreatPower gp in greatPowers)
				{
					if (gp.name == fields[10])
					{
						territory.greatPower = gp;
						gp.territories.Add(territory);
					}
				}
			}
		}

		// After the territories are created, include their borders.
		// This is done after so that when we are referring to territories we are referring to the objects created earlier. 
		for (int i = 1; i < lines.Length; i++)
		{
			List<string> fields = SplitCsvLine(lines[i]).ToList();

			if (fields[0] == string.Empty)
				continue;

			// The borders will be a comma delimited list - so we can split it then search in the hashmap
			foreach (var s in fields[3].Split(','))
			{
				int tid = Convert.ToInt32(s.Trim(new[] { ' ' }));
				// Indexing by i - 1 relies on no row before this one having been skipped, so each
				// territory lines up with its CSV row; an unknown border id throws
				// KeyNotFoundException.
				territories[i - 1].borders.Add(territoryIds[tid]);
			}
		}

		// This assumes that the territory visuals are created in order! Otherwise it will paint the wrong thing. 
		int x = 0;
		// Find all the tranforms for the territories 
		foreach (TerritoryVisual t in territorySpritesParent.GetComponentsInChildren<TerritoryVisual>())
		{
			territoryVisuals.Add(t);
			t.territory = territories[x];
			t.gameObject.name = t.territory.name;
			t.sprite = t.GetComponent<UI2DSprite>();
			x++;
		}
		// Changes are applied after ownership is set, so productivity reaches only territories a
		// power owns in 1900. They are kept across Reset and reapplied on every replay.
		foreach (Change change in changes)
		{
			foreach (GreatPower gp in greatPowers)
			{
				if (change.target == gp.name || change.target == "all")
				{
					if (change.change == "productivity")
					{
						foreach (Territory t in gp.territories)
						{
							// Assigned, not added, so when several changes match, the last one
							// wins.
							t.industryBoost = change.amount;
						}
					}
					else if (change.change == "relationships")
					{
						foreach (GreatPower gp2 in greatPowers)
						{
							if (gp2 != gp)
							{
								if (gp.relations.ContainsKey(gp2))
								{
									gp.relations[gp2] += change.amount;
								}
								else
								{
									Debug.Log("moo");
								}
							}
						}
					}
					else if (change.change == "awakened-opinion")
					{
						gp.awakenedPublicOpinion += change.amount;
					}
					else if (change.change == "leader-type")
					{
						// Only amounts 1 to 4 change the personality; any other value leaves it as
						// it is.
						if (change.amount == 1)
						{
							gp.expansionPersonality = ExpansionPersonality.Opportunistic;
						}
						if (change.amount == 2)
						{
							gp.expansionPersonality = ExpansionPersonality.Economic;
						}
						if (change.amount == 3)
						{
							gp.expansionPersonality = ExpansionPersonality.Isolationalist;
						}
						if (change.amount == 4)
						{
							gp.expansionPersonality = ExpansionPersonality.Militaristic;
						}
					}
				}
			}
		}
		CheckEvents("start");
		articleViewer.SetPeriod(1899, 1900);
		CalcTotals();
		PaintStuff();
	}

	/// <summary>
	/// Goes to a point in time 
	/// </summary>
	/// <param name="targetYear"></param>
	public void SetYear(int targetYear)
	{
		// Past states are not stored, so going backwards rebuilds from 1900 and ticks forward
		// again; an empty articlesText means Reset has never run.
		if (targetYear < year || articlesText.Count == 0)
		{
			Reset();
		}
		for (int i = year; i < targetYear; i++)
		{
			Tick();
		}
		// targetYear / 20 is already integer division; 1957 gives 1940, so the viewer shows 1920
		// to 1940. Years 1900 to 1919 leave the period unchanged.
		var roundedTo20 = Mathf.FloorToInt(targetYear / 20) * 20;
		if (roundedTo20 != 1900)
		{
			articleViewer.SetPeriod(roundedTo20 - 20, roundedTo20);
		}

		PaintStuff();
		sliding = false;
	}

	/// <summary>
	/// Regenerates the world up until the point in time, called from the slider when it is changed
	/// </summary>
	public void OnYearSlide()
	{
		// Blocks re-entry while a SetYear call is still running; SetYear clears the flag when it
		// finishes.
		if (sliding)
		{
			return;
		}
		sliding = true;
		// The slider runs 0 to 1 across a century: 0.57 maps to 1957.
		int targetYear = Mathf.RoundToInt(slider.value * 100) + 1900;
		SetYear(targetYear);
	}

	/// <summary>
	/// Counts the total world population and armies
	/// </summary>
	public void CalcTotals()
	{
		totalPopulation = 0;
		foreach (Territory t in territories)
		{
			// Each territory is floored before summing, so fractional population is dropped per
			// territory.
			totalPopulation += Mathf.FloorToInt(t.population);
		}
		totalArmies = 0;
		foreach (GreatPower gp in greatPowers)
		{
			totalArmies += gp.armyStrength;
		}
		independentTerritories = territories.Count(x => x.greatPower == null);
	}

	/// <summary>
	/// Parses a csv line.
	/// </summary>
	/// <param name="line">Line.</param>
	private string[] SplitCsvLine(string line)
	{
		string pattern = @"
		    # Match one value in valid CSV string.
		    (?!\s*$)                                      # Don't match empty last value.
		    \s*                                           # Strip whitespace before value.
		    (?:                                           # Group for value alternatives.
		      '(?<val>[^'\\]*(?:\\[\S\s][^'\\]*)*)'       # Either $1: Single quoted string,
		    | ""(?<val>[^""\\]*(?:\\[\S\s][^""\\]*)*)""   # or $2: Double quoted string,
		    | (?<val>[^,'""\s\\]*(?:\s+[^,'""\s\\]+)*)    # or $3: Non-comma, non-quote stuff.
		    )                                             # End group of value alternatives.
		    \s*                                           # Strip whitespace after value.
		    (?:,|$)                                       # Field ends on comma or EOS.
		    ";

		// ExplicitCapture leaves only the named group "val" as a capture, so Groups[1] is the
		// field with its quotes and surrounding whitespace removed.
		return (from match in Regex.Matches(line, pattern, RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture | RegexOptions.Multiline).Cast<Match>()
				select match.Groups[1].Value).ToArray();
	}

	/// <summary>
	/// Goes through one year that has passed 
	/// </summary>
	public void Tick()
	{
		// The year is incremented first so events see the new year. Every territory starts before
		// any power, and powers end before territories.
		year++;
		Log(this, "Start year " + year, "");
		foreach (Territory t in territories)
		{
			t.TickStart();
		}
		foreach (GreatPower gp in greatPowers)
		{
			gp.TickStart();
		}
		foreach (GreatPower gp in greatPowers)
		{
			gp.TickEnd();
		}
		foreach (Territory t in territories)
		{
			t.TickEnd();
		}
		CheckEvents("endyear");
		// After the increment, this fires in 1920, 1940, 1960, 1980 and 2000, never in 1900.
		if (year >= 1900 && year <= 2000 && year % 20 == 0)
		{
			CheckEvents("endperiod");
		}
		CalcTotals();
		PaintStuff();
	}

	/// <summary>
	/// Logs an event to the console for debugging. 
	/// </summary>
	/// <param name="subject"></param>
	/// <param name="message"></param>
	/// <param name="type"></param>
	/// <param name="value"></param>
	public void Log(UnityEngine.Object subject, string message, string type = "", float value = 0)
	{
		Debug.Log(subject.name + ": " + message);
	}

	/// <summary>
	/// Test function for debugging
	/// </summary>
	public void OnClick()
	{
		for (int i = 0; i < 10; i++)
		{
			Tick();
		}
	}

	/// <summary>
	/// Updates the color of the territories to show the borders of whichever territory owns them, also sets the year and the death count. 
	/// </summary>
	public void PaintStuff()
	{
		yearLabel.text = year.ToString();
		deathLabel.text = "Deaths: " + unnaturalDeaths + "M";
		foreach (TerritoryVisual x in territoryVisuals)
		{
			// Territories with no owner are painted white.
			x.sprite.color = x.territory.greatPower != null ? x.territory.greatPower.color : Color.white;
		}
	}

	public void AddArticle(string artId, bool isStoryEvent, GreatPower gp1 = null, GreatPower gp2 = null, Territory t1 = null, int number = 0)
	{
		List<string> fields = articlesText[artId];
		// Only columns 2 to 5 get the placeholders {Power_1}, {Power_2}, {country} and {X} filled;
		// a missing argument becomes empty, {X} becomes "0", and an unknown artId throws.
		articles.Add(ScriptableObject.CreateInstance<Article>().Init(isStoryEvent, year, fields[2].Replace("{Power_1}", gp1 != null ? gp1.name : string.Empty).Replace("{Power_2}", gp2 != null ? gp2.name : string.Empty).Replace("{country}", t1 != null ? t1.name : string.Empty).Replace("{X}", number.ToString()), 
													fields[3].Replace("{Power_1}", gp1 != null ? gp1.name : string.Empty).Replace("{Power_2}", gp2 != null ? gp2.name : string.Empty).Replace("{country}", t1 != null ? t1.name : string.Empty).Replace("{X}", number.ToString()), 
													fields[4].Replace("{Power_1}", gp1 != null ? gp1.name : string.Empty).Replace("{Power_2}", gp2 != null ? gp2.name : string.Empty).Replace("{country}", t1 != null ? t1.name : string.Empty).Replace("{X}", number.ToString()), 
													fields[5].Replace("{Power_1}", gp1 != null ? gp1.name : string.Empty).Replace("{Power_2}", gp2 != null ? gp2.name : string.Empty).Replace("{country}", t1 != null ? t1.name : string.Empty).Replace("{X}", number.ToString()), 
													fields[6], 
													fields[7]));
	}

	public void CheckEvents(string type, GreatPower gp1 = null, GreatPower gp2 = null, Territory t1 = null, int number = 0)
	{
		//Story Events
		if (type == "conquest")
		{
			AddArticle("sim1", false, gp1, gp2, t1, number);
		}
		if (type == "union")
		{
			AddArticle("sim2", false, gp1, gp2, t1, number);
		}
		if (type == "skirmish")
		{
			AddArticle("sim3", false, gp1, gp2, t1, number);
		}
		if (type == "endyear")
		{
			foreach (GreatPower gp in greatPowers)
			{
				// A power at exactly 0.75 gets neither sim4 nor sim5.
				if (gp.awakenedPublicOpinion < 0.75f)
				{
					AddArticle("sim4", false, gp);
				}
			}
		}
		if (type == "endyear")
		{
			foreach (GreatPower gp in greatPowers)
			{
				if (gp.awakenedPublicOpinion > 0.75f)
				{
					AddArticle("sim5", false, gp);
				}
			}
		}
		//Hardcoded events
		//Start of the game 
		if (type == "start" && year == 1900)
		{
			AddArticle("s0", true);
		}
		//End of the game
		if (type == "endperiod" && year == 2000)
		{
			AddArticle("s5", true);
		}
		//The Chosen One Emerges + All-Azooga
		if (type == "endperiod" && year == 1920)
		{
			GreatPower strongestAwakened = greatPowers.Where(x => x.awakenedArmy > 0).OrderByDescending(x => x.awakenedArmy).FirstOrDefault();
			// This takes the first power in list order with such a relation, not the power with
			// the lowest one. Self relations are 0 and never match.
			GreatPower worstRelation = greatPowers.Where(x => x.relations.Any(y => y.Value <= -0.75f)).FirstOrDefault();
			GreatPower badRelation = greatPowers.Where(x => x.relations.Any(y => y.Value <= -0.5f)).FirstOrDefault();

			if (strongestAwakened != null)
			{
				AddArticle("s1_1", true, strongestAwakened);
				strongestAwakened.awakenedPublicOpinion += 0.25f;
				foreach (GreatPower gp in greatPowers)
				{
					if (gp != strongestAwakened)
					{
						gp.awakenedPublicOpinion -= 0.5f;
					}
				}
			}
			else if (worstRelation != null)
			{
				var otherGp = worstRelation.relations.Where(y => y.Value <= -0.75f).First().Key;
				int fights = RunRandomSkirmishesUntilDeath(greatPowers, 16);
				AddArticle("s1_2", true, worstRelation, otherGp, null, fights);
			}
			else if (badRelation != null)
			{
				var otherGp = badRelation.relations.Where(y => y.Value <= -0.5f).First().Key;
				int fights = RunRandomSkirmishesUntilDeath(greatPowers, 8);
				AddArticle("s1_3", true, badRelation, otherGp, null, fights);
			}
			else //If somehow no one begins to hate anyone in the world, then there is a massive war
			{
				int fights = RunRandomSkirmishesUntilDeath(greatPowers, 1);
				AddArticle("s1_4", true, null, null, null, fights);
			}
		}
		//The Age of All, Nazis + ChOsEn OnE
		if (type == "endperiod" && year == 1940)
		{
			bool someoneIsVeryConcerned = greatPowers.Any(x => x.awakenedPublicOpinion <= -0.5f);
			GreatPower strongestNegative = greatPowers.OrderBy(x => x.awakenedPublicOpinion).First();
			GreatPower strongestPositive = greatPowers.OrderByDescending(x => x.awakenedPublicOpinion).First();
			GreatPower germania = greatPowers.Where(x => x.name == "Germania").First();
			if (someoneIsVeryConcerned)
			{
				foreach (GreatPower gp in greatPowers)
				{
					if (gp.name == "Germania")
					{
						gp.awakenedPublicOpinion -= 0.5f;
					}
					else
					{
						gp.awakenedPublicOpinion -= 0.25f;
					}
				}
				float unnaturalDeaths = 0;
				foreach (Territory t in territories)
				{
					int deaths = Mathf.RoundToInt(t.awakened * 0.5f);
					t.awakened -= deaths;
					// deaths / 1000 is integer division, so an awakened count of 1000 gives deaths
					// 500 and removes nothing from population, while 3000 gives 1500 and removes
					// 1.
					t.population -= deaths / 1000;
					t.unnaturalDeaths += deaths / 1000;
					unnaturalDeaths += deaths / 1000;
				}
				this.unnaturalDeaths += Mathf.RoundToInt(unnaturalDeaths);
				AddArticle("s2_1", true, germania, null, null, Mathf.RoundToInt(unnaturalDeaths));
			}//If someone is kind of concerned, and someone is only slightly not concerned, they fight. 
			else if (strongestNegative.awakenedPublicOpinion < 0 && strongestPositive.awakenedPublicOpinion > 0.25f)
			{
				int fights = RunSkirmishesUntilDeath(strongestNegative, strongestPositive, 5);
				AddArticle("s2_2", true, strongestNegative, strongestPositive, null, fights);
			}
			else
			{
				AddArticle("s2_4", true, germania);
			}
		}
		//Maybe the Wrong Ending + Monster of Dots 
		if (type == "endperiod" && year == 1960)
		{
			GreatPower techWinner = greatPowers.OrderByDescending(x => x.techLevel).First();
			GreatPower enemy = techWinner.relations.OrderBy(x => x.Value).First().Key;
			bool isLots = greatPowers.Count(x => x.awakenedPublicOpinion < -0.25f) >= 3;
			if (techWinner.techLevel > 15)
			{
				Territory t = enemy.territories.OrderByDescending(x => x.population).First();
				AddArticle("s3_1", true, techWinner, enemy, t);
				// Fifteen population units are removed from the enemy's territories, most populous
				// first: with 10 and 8, the first drops to 0 and the second to 3. None of this is
				// added to unnaturalDeaths.
				float deaths = 15;
				foreach (Territory x in enemy.territories.OrderByDescending(x => x.population))
				{
					if (deaths > x.population)
					{
						deaths -= Mathf.RoundToInt(x.population);
						x.population = 0;
					}
					else
					{
						x.population -= deaths;
						deaths = 0;
					}
					if (deaths <= 0)
					{
						break;
					}
				}
			}
			else if (isLots)
			{
				int fights = RunRandomSkirmishesUntilDeath(greatPowers, 40);
				foreach (GreatPower gp in greatPowers)
				{
					// Every power's awakened recruitment is cut to a tenth.
					gp.awakenedRecruitment *= 0.1f;
				}
				AddArticle("s3_2", true, null, null, null, fights);
			}
			else
			{
				int fights = RunRandomSkirmishesUntilDeath(greatPowers, 80);
				AddArticle("s3_3", true, null, null, null, fights);
			}
		}
		//The Great Pacifist 
		if (type == "endperiod" && year == 1980)
		{
			// This is a sum, not an average, but it has the same sign as the average, so the
			// comparison with zero is unaffected.
			float totalOpinion = greatPowers.Sum(x => x.awakenedPublicOpinion);
			GreatPower pos = greatPowers.Where(x => x.awakenedPublicOpinion > 0).OrderByDescending(x => x.awakenedPublicOpinion).FirstOrDefault();
			if (totalOpinion > 0)
			{
				unnaturalDeaths += 1;
				foreach (GreatPower gp in greatPowers)
				{
					gp.awakenedPublicOpinion += 0.25f;
				}
				AddArticle("s4_1", true);
			}
			else if (pos != null)
			{
				unnaturalDeaths += 10;
				AddArticle("s4_2", true, pos);
			}
			else
			{
				unnaturalDeaths += 20;
				AddArticle("s4_3", true);
				foreach (GreatPower gp in greatPowers)
				{
					gp.awakenedPublicOpinion -= 0.25f;
				}
			}
		}
		//The Realization
		if (type == "endperiod" && year == 2000)
		{
			// Endings are tested in order and the first match wins, so the death thresholds
			// override every other condition.
			if (unnaturalDeaths > 100) {
				ending = "ctulhu";
			} else if (unnaturalDeaths > 50) {
				ending = "shubnig";
			} else if (greatPowers.Sum(x => x.awakenedArmy) > greatPowers.Sum(x => x.army)) {
				ending = "cleanse-non-awakened";
			} else if (greatPowers.Average(x => x.awakenedPublicOpinion) < -0.5f) {
				ending = "cleanse-awakened";
			} else if (greatPowers.Average(x => x.relations.Average(z => z.Value)) > 0.5f) {
				ending = "ww3";
			} else {
				ending = "peace";
			}
		}
	}

	/// <summary>
	/// Stops once the deaths since the call reach death or the fight count reaches 15. Each pass is
	/// two attacks, so at most 16 fights are returned.
	/// </summary>
	public int RunSkirmishesUntilDeath(GreatPower gp1, GreatPower gp2, float death, bool doSwitch = true)
	{
		int startD = unnaturalDeaths;
		int fights = 0;
		while ((unnaturalDeaths - startD) < death && fights < 15)
		{
			var borders = gp1.territories.Where(x => x.borders.Any(y => y.greatPower == gp2));
			var borders2 = gp2.territories.Where(x => x.borders.Any(y => y.greatPower == gp1));
			if (borders.Count() == 0)
			{
				// With no shared border, either side may target any territory the other owns.
				borders = gp1.territories;
			}
			if (borders2.Count() == 0)
			{
				borders2 = gp2.territories;
			}
			Territory t = random.Pick(borders2);
			// With doSwitch false the attack still resolves, but ownership is left unchanged.
			if (gp1.Attack(t) && doSwitch)
			{
				gp1.territories.Add(t);
				gp2.territories.Remove(t);
				if (t.conquest != null)
				{
					// The old owner is still in t.greatPower here, so the conquest is removed from
					// the loser's list; reassigning greatPower first would target the winner.
					t.greatPower.conquests.Remove(t.conquest);
					t.conquest = null;
				}
				t.greatPower = gp1;
			}
			Territory t2 = random.Pick(borders);
			if (gp2.Attack(t2) && doSwitch)
			{
				gp2.territories.Add(t2);
				gp1.territories.Remove(t2);
				if (t2.conquest != null)
				{
					t2.greatPower.conquests.Remove(t2.conquest);
					t2.conquest = null;
				}
				t2.greatPower = gp2;
			}
			fights += 2;
		}
		return fights;
	}

	public int RunRandomSkirmishesUntilDeath(List<GreatPower> gps, int death, bool doSwitch = true)
	{
		int startD = unnaturalDeaths;
		int fights = 0;
		// The cap of 15 is only checked between rounds, so with six powers up to 18 skirmishes
		// run. The inner test uses > while this one uses <, so exactly reaching death finishes the
		// round.
		while ((unnaturalDeaths - startD) < death && fights < 15)
		{
			//Run a bunch of skirmishes until someone is dead
			foreach (GreatPower gp1 in gps)
			{
				RunRandomSkirmish(gp1, doSwitch);
				fights++;
				if ((unnaturalDeaths - startD) > death)
				{
					break;
				}
			}
		}
		return fights;
	}

	public void RunRandomSkirmish(GreatPower gp1, bool doSwitch = true)
	{
		var borders = territories.Where(x => x.greatPower != null && x.greatPower != gp1 && x.borders.Any(y => y.greatPower == gp1));
		if (borders.Count() == 0)
		{
			// The fallback excludes gp1's own territories and unowned ones.
			borders = territories.Where(x => x.greatPower != null && x.greatPower != gp1);
		}
		Territory t = random.Pick(borders);
		if (gp1.Attack(t) && doSwitch)
		{
			gp1.territories.Add(t);
			t.greatPower.territories.Remove(t);
			if (t.conquest != null)
			{
				t.greatPower.conquests.Remove(t.conquest);
				t.conquest = null;
			}
			t.greatPower = gp1;
		}
	}
}
