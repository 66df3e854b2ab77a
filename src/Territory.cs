using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class Territory : ScriptableObject
{
    [NonSerialized]
    public World world;

    public int id;

    public int goods;

    /// <summary>
    /// Awakened per 100 = percentage, max 1 mil = 100%.
    /// </summary>
    public int awakened;
    /// <summary>
    /// 1 pop = X per tic
    /// </summary>
    public float population = 10;
    /// <summary>
    ///  Gr/yr pop
    /// </summary>
    public float populationGrowth = 0.02f;
    public float awakenedGrowth = 0.05f;
    public GreatPower greatPower;
    /// <summary>
    /// Units available to the economy: estimate of population percentage that is not digging ditches.
    /// </summary>
    public float nationalArmyRate = 0.05f;
    public List<Territory> borders = new List<Territory>();
    public int resources = 1000;
    public int techLevel = 1;
    public float industryBoost; //tech effect applied to old territories on the map when deciding to try
    /// <summary>
    /// These are other economic unions that the inhabitants of this territory have been affected by.
    /// </summary>
    public List<Union> unions = new List<Union>();
    public Conquest conquest = null;
    public int unnaturalDeaths;
    public int tickGoodsProduced;

    //Calculated!
    public float serviceProductivity {get{return .8f + (this.techLevel / 10);}}
    public float industryProductivity {get{return .8f + (this.techLevel / 10) + this.industryBoost;}}

    public void TickStart()
    {
        tickGoodsProduced = 0;

        var popGrowth = population * populationGrowth;
        population+=popGrowth;
        Log("Population growth (" + populationGrowth + "): +" + popGrowth + " = " + population);

        //Productivities are in ongoing conversation... how to balance with the rest of the world.
        var goodsService = Mathf.RoundToInt(population * serviceProductivity);
        goods+=goodsService;
        tickGoodsProduced+=goodsService;

        var goodsManaufacturer = Mathf.RoundToInt(population * industryProductivity);
        //If territory does not have enough resources to do this, then there is not enough goods made.
        goodsManaufacturer = Mathf.Min(resources, goodsManaufacturer);
        resources-=goodsManaufacturer;
        goods+=goodsManaufacturer;
        tickGoodsProduced+=goodsManaufacturer;

        Log("Goods production: Services (" + serviceProductivity + "): +" + goodsService + ", Industry (" + industryProductivity + "): +" + goodsManaufacturer + " (" + resources + " left)");

        var awakenedIncrease = Mathf.CeilToInt(awakened * awakenedGrowth);
        awakened = awakened + awakenedIncrease;
        // The awakened count is capped at population × 1,000,000, which is 100% by the field's own
        // scale.
        awakened = Mathf.Min(awakened, Mathf.RoundToInt(population*1000000f));
        Log("Awakened growth: +" + awakenedIncrease + " = " + awakened);

        //Contact provides the blessing of the elder gods... or the outsiders.
        if (awakened>5){
            foreach (var item in borders)
            {
                if (item.awakened<5)
                {
                    item.awakened++;
                    item.Log("Contact: Awakened from `" + name + "` connect: +1 awakened");
                }
            }
        }
    }

    public void TickEnd()
    {
        // Each unit of population eats one good per tick; a shortfall kills half of the unfed
        // excess, rounded, and wipes out the stock.
        if (goods < population)
        {
            //If goods < 1 click, population drops by 50% of excess population and goods is erased.
            var excessPop = population - goods;
            var excessPopLost = Mathf.RoundToInt( excessPop * 0.5f );
            population -= excessPopLost;
            goods = 0;
            Log("Starvation! " + excessPop + " cannot be fed. " + excessPopLost + " die.");
        }
        else
        {
            goods -= Mathf.CeilToInt(population);
        }

        // Goods beyond ten times the population buy one tech level per tick at a cost of
        // floor(population × 10).
        if (goods> population*10)
        {
            goods -= Mathf.FloorToInt(population * 10);
            techLevel++;
            Log("Tech increase! -" + (Mathf.FloorToInt(population * 10)) + " goods = Tech " + techLevel + ".");
        }
    }

    public int GetNationalArmyStrength()
    {
        // National army strength is population × rate × 10 × tech multiplier. For example,
        // population 20 at 0.05 with tech below 10 gives 10.
        return Mathf.RoundToInt(population * nationalArmyRate * 10 * (1 + (techLevel / 10)));
    }

    public void Log(string message)
    {
        world.Log(this, message);
    }
}
