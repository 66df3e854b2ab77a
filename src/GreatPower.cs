/*
 * Simulates one great power each tick: it taxes its territories, pays its army, funds the
 * conquests and economic unions it is converting, recruits from the awakened population and
 * decides whether to expand. TickStart reads each territory's tickGoodsProduced, so the
 * territories' own TickStart must run first. TickEnd then spends the tax pool in a fixed order:
 * army pay, conquests, unions, expansion, defence and redistribution. Shortfalls and frustrated
 * plans add up as unhappiness, which moves the tax rate. Conquests and unions are linked both
 * ways, in this power's lists and on the territory, and both sides are updated together.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public class GreatPower : ScriptableObject
{
    /// <summary>
    /// Converting a territory takes this many times its population in goods. With population 10, a
    /// conquest or union completes at 200 goods.
    /// </summary>
    public const int CONVERT_YEARS = 20;

    [NonSerialized]
    public World world;

    public int awakenedArmy;
    public float awakenedPublicOpinion;
    public ExpansionPersonality expansionPersonality;
    public List<Territory> territories = new List<Territory>();
    public float taxRate = 0.1f;
    public int army = 10;
    public List<Conquest> conquests = new List<Conquest>();
    public List<Union> unions = new List<Union>();
    public float awakenedRecruitment = 0.2f; //1 pop = X army goes here
    public float egalitarianRating;
    public int awakenedTotalPopulation;
    public Dictionary<GreatPower, float> relations = new Dictionary<GreatPower, float>();
    public int techLevel = 1;
    public Color color = Color.white;
    public int tickTaxGoods;

    /// <summary>
    /// techLevel / 10 is integer division, so tech 1 to 9 gives a factor of 1 and tech 12 gives 2.
    /// For example, army 10 plus 5 awakened at tech 12 gives 30.
    /// </summary>
    public int armyStrength { get{ return (army + awakenedArmy) * (1 + techLevel / 10); }}

    public void TickStart()
    {
        tickTaxGoods = 0;

        foreach (var item in territories)
        {
            // Tax is floored and removed from the territory's goods, so 57 produced at a 0.1 rate
            // takes 5.
            var taxed = Mathf.FloorToInt(item.tickGoodsProduced * taxRate);
            item.goods -= taxed;
            tickTaxGoods += taxed;

            // The power's tech level only ever rises, to the highest level among its territories.
            if (item.techLevel > this.techLevel)
            {
                this.techLevel = item.techLevel;
                Log("Tech level of `" + item + "` is higher than own, increasing tech to " + item.techLevel);
            }
        }

        Log("Taxation " + taxRate + "%: " + tickTaxGoods);
    }

    public void TickEnd()
    {
        int unhappy = 0;
        // Each army unit costs one good. With army 10 and 6 tax goods, the army shrinks to 6, the
        // pool empties and unhappiness gains 4.
        if (army>tickTaxGoods)
        {
            var inc = army - tickTaxGoods;
            army-=inc;
            tickTaxGoods = 0;
            unhappy+=inc;
            Log("Not enough tax to pay armies!");
        }
        else
        {
            tickTaxGoods-=army;
        }
        Log("Paid armies:" + army);

        // The loop runs over an array copy because completed entries are removed from the list
        // inside it.
        foreach (var item in conquests.ToArray())
        {
            // Suppression costs population times one plus the national army rate, rounded up, so
            // population 10 at rate 0.05 costs 11. Any shortfall becomes unhappiness, and only
            // what the pool still holds is paid.
            var suppress = Mathf.CeilToInt(item.territory.population * (1+item.territory.nationalArmyRate));
            if (suppress>tickTaxGoods){
                unhappy+=suppress-tickTaxGoods;
            }

            suppress = Mathf.Min(tickTaxGoods, suppress);

            item.goods += suppress;
            tickTaxGoods-=suppress;
            Log("Suppressed conquered `" + item.territory.name + "`: -" + suppress + " goods: " + item.goods + "/" + CONVERT_YEARS * item.territory.population);
            // The goal uses the current population, so population growth moves it while conversion
            // is under way.
            if (item.goods>=CONVERT_YEARS * item.territory.population)
            {
                conquests.Remove(item);
                item.territory.conquest = null;
                Log("Conversion of conquered `" + item.territory.name + "` complete!");
            }
        }

        foreach (var item in unions.ToArray())
        {
            // A union costs its population in goods each tick, rounded up, with shortfall counted
            // as for a conquest.
            var invest = Mathf.CeilToInt(item.territory.population);
            if (invest>tickTaxGoods){
                unhappy+=invest-tickTaxGoods;
            }

            invest = Mathf.Min(tickTaxGoods, invest);

            item.goods += invest;
            tickTaxGoods-=invest;
            Log("Invested into union with `" + item.territory.name + "`: -" + invest + " goods: " + item.goods + "/" + CONVERT_YEARS * item.territory.population);
            if (item.goods>=CONVERT_YEARS * item.territory.population)
            {
                // On completion, this union leaves both lists and the territory joins this power
                // before rival unions are cleared.
                unions.Remove(item);
                territories.Add(item.territory);
                item.territory.unions.Remove(item);
                item.territory.greatPower = this;
                Log("Economic Union with `" + item.territory.name + "` complete, integrated!");

                world.CheckEvents("union", this, null, item.territory);

                //Reset all unions in a territory.
                foreach (var u in item.territory.unions.ToList())
                {
                    // Rival unions on the absorbed territory are removed from both sides, and the
                    // goods they invested are not returned.
                    var s = u.greatPower.unions.Remove(u);
                    var t = item.territory.unions.Remove(u);

                    if (!s || !t)
                    {
                        Debug.Log("BAAAAD");
                    }

                    Log(u.greatPower.name + " invested " + u.goods + ", might be pissed?");
                }
            }
        }

        //Reupdate population
        awakenedTotalPopulation = 0;
        // The total is recounted because conquests and unions may have changed the territory list.
        foreach (var item in territories)
        {
            awakenedTotalPopulation+=item.awakened;
        }

        // For example, 1000 awakened at recruitment 0.2 with opinion 0 targets 2 units. A gap of
        // one unit or less changes nothing.
        var newAwakenedArmy = awakenedTotalPopulation * awakenedRecruitment * (1+awakenedPublicOpinion) / 100;
        if (newAwakenedArmy-awakenedArmy>1)
        {
            // Each recruited unit takes 100 awakened, split by share. With 2 new units, a
            // territory holding 600 of 1000 loses 120.
            var inc = Mathf.FloorToInt(newAwakenedArmy-awakenedArmy);
            awakenedArmy+=inc;
            Log(inc + " awakened army units recruited.");
            foreach (var territory in territories)
            {
                // Each territory gives up its share of the awakened population.
                territory.awakened-=Mathf.RoundToInt(inc*100*(awakenedTotalPopulation==0?0:((float)territory.awakened/awakenedTotalPopulation)));
            }
        }
        else if (newAwakenedArmy-awakenedArmy<-1)
        {
            // A quarter of the difference is disbanded, and returned to each territory by its share.
            var destruct = Mathf.FloorToInt((newAwakenedArmy-awakenedArmy) * -0.25f);
            // A gap of -8 disbands floor(2) = 2 units and returns 200 awakened, split by share.
            awakenedArmy-=destruct;
            foreach (var territory in territories)
            {
                territory.awakened+=Mathf.RoundToInt(destruct*100*(awakenedTotalPopulation==0?0:((float)territory.awakened/awakenedTotalPopulation)));
            }
        }

        //Next decision
        var budget = DoEgalitarianCheck(tickTaxGoods);
        Log("Egalitarianism: " + budget + " goods wanted.");

        if (expansionPersonality==ExpansionPersonality.Isolationalist)
        {
            //NOP
        }
        else if (expansionPersonality==ExpansionPersonality.Opportunistic){
            //These should be in ascending order in preference so if must stay after.
            if (conquests.Count+unions.Count<1)
            {
                // buyUnion ends true when either kind of expansion was started, whichever one was
                // tried first.
                var buyUnion = false;
                // Opportunistic powers expand only while nothing is being converted. A coin flip
                // picks whether conquest or union is tried first, and the other is the fallback.
                if (world.random.NextFloat()<0.5f)
                {
                    if (!DoConquest(tickTaxGoods-budget))
                    {
                        buyUnion = DoUnion(tickTaxGoods-budget);
                    }
                    else
                    {
                        buyUnion = true;
                    }

                    if (!buyUnion && conquests.Count==0)
                    {
                        // When the conquest-first path fails, half the remaining tax is added to
                        // the army without being taken from the pool.
                        var insulting = tickTaxGoods/2;
                        army+=insulting;
                        unhappy ++;
                        Log("No conquests.. opportunistic persona sad: +" + insulting + " army.");
                    }
                }
                else
                {
                    if (!DoUnion(tickTaxGoods-budget))
                    {
                        buyUnion = DoConquest(tickTaxGoods-budget);
                    }
                    else
                    {
                        buyUnion = true;
                    }

                    if (!buyUnion && unions.Count==0)
                    {
                        unhappy ++;
                        Log("No unions.. opportunistic persona sad.");
                    }
                }
            }
        }
        else if (expansionPersonality==ExpansionPersonality.Economic){
            //These should be in ascending order in preference so if must stay after.
            if (unions.Count<1)
            {
                // Economic powers seek only unions, and only one at a time.
                var buyUnion = DoUnion(tickTaxGoods-budget);

                if (!buyUnion && unions.Count==0)
                {
                    unhappy ++;
                    Log("No unions.. economic persona sad.");
                }
            }
        }
        else if (expansionPersonality==ExpansionPersonality.Militaristic){
            if (conquests.Count<1)
            {
                // Militaristic powers seek only conquests, one at a time, and a failure adds half
                // the remaining tax to the army.
                var buyConquest = DoConquest(tickTaxGoods-budget);

                if (!buyConquest && conquests.Count==0)
                {
                    var insulting = tickTaxGoods/2;
                    army+=insulting;
                    Log("No conquests.. military persona sad: +" + insulting + " army.");
                    unhappy ++;
                }
            }
        }

        //These should be mutually exclusive so unhappiness + modifies only once.
        //Strict military check.
        var warmongering = true;
        // Each stronger rival either adds a quarter of the remaining tax to the army, once per
        // rival, or adds unhappiness when no tax is left. Army added here is not drawn from the
        // pool.
        foreach (var item in world.greatPowers)
        {
            if (item==this) continue;

            if (item.armyStrength>armyStrength){
                if (tickTaxGoods<=0)
                {
                    //Military critical as theyre gonna conquer us and we can't afford defence.
                    unhappy ++;
                    Log("Sees " + item + " has bigger army strength, raise taxes!");
                }
                else
                {
                    var add = tickTaxGoods/4;
                    Log("Sees " + item + " has bigger army strength (" + item.armyStrength + " vs " + armyStrength +"), increasing by " + add);
                    army += add;
                }

                warmongering = false;
            }
        }
        if (warmongering)
        {
            // Only a power with no rival stronger than itself sheds army, by up to a quarter of
            // the remaining tax.
            var dec = Mathf.Min(army, tickTaxGoods / 4);
            army -= dec;
            Log("We're the strongest, reduce army by " + dec + " to "+ armyStrength + "), increasing by " + dec);
        }

        unhappy+=budget;

        //Dynamic tax rate, +- 1% depending on unhappiness
        if (unhappy>0 && taxRate < 0.7f){
            // Any unhappiness raises the rate by one point, up to about 0.7. Otherwise, leftover
            // tax lowers it, down toward 0.05.
            taxRate+=0.01f;
            Log("Raised taxes by 1% to " + taxRate);
        }else if (tickTaxGoods>0 && taxRate > 0.05f){
            taxRate-=0.01f;
            Log("Lowered taxes by 1% to " + taxRate);
        }

        //Redistribute 'excess' taxes higher in taxation, lower in techlevel
        if (tickTaxGoods>0){
            // Leftover tax goes back to the territories, weighted by population over tech level.
            // Populations of 100 at tech 1 and 100 at tech 4 weigh 100 and 25, so 50 goods split
            // into 40 and 10. Flooring can drop remainders.
            float total = 0;
            foreach (var item in territories)
            {
                total += item.population / item.techLevel;
            }
            Log("Redistrubuting " + tickTaxGoods + " excess taxes.");
            // This guards the share calculation against division by zero.
            if (total==0) total = 1;
            foreach (var item in territories)
            {
                item.goods+=Mathf.FloorToInt(tickTaxGoods * (item.population / item.techLevel / total));
            }
        }

        //Reupdate population
        awakenedTotalPopulation = 0;
        foreach (var item in territories)
        {
            awakenedTotalPopulation+=item.awakened;
        }
    }

    /// <summary>
    /// Candidates are unowned neighbours of any owned territory whose population is below twenty
    /// times the budget, so a budget of zero or less finds none while populations are positive. The
    /// Union test passes only when neither the neighbour nor this power has any union. A neighbour
    /// that touches several owned territories is listed once per contact, which raises its odds in
    /// the random pick.
    /// </summary>
    public bool DoUnion(float budget)
    {
        var targets = new List<Territory>();

        foreach (var item in territories)
        {
            foreach (var border in item.borders)
            {
                if (border.greatPower==null && border.population<budget*CONVERT_YEARS && (border.unions.Union(unions).Count())==0)
                {
                    targets.Add(border);
                }
            }
        }
        Log("Looking for Economic Union target, " + targets.Count + " targets.");

        if (targets.Count>0)
        {
            var pick = new Union();
            pick.greatPower = this;
            pick.territory = world.random.Pick(targets);
            unions.Add(pick);
            pick.territory.unions.Add(pick);
            Log("Created starting Economic Union with `" + pick.territory + "`");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses DoUnion's target rules plus one more: this power's strength must exceed twice the
    /// neighbour's national army. It then attacks one random pick.
    /// </summary>
    public bool DoConquest(float budget)
    {
        var targets = new List<Territory>();

        foreach (var item in territories)
        {
            foreach (var border in item.borders)
            {
                if (border.greatPower==null && border.population<budget*CONVERT_YEARS && armyStrength>border.GetNationalArmyStrength()*2 && (border.unions.Union(unions).Count())==0)
                {
                    targets.Add(border);
                }
            }
        }
        Log("Looking for bordering Conquest target, " + targets.Count + " targets.");

        if (targets.Count>0)
        {
            var target = world.random.Pick(targets);
            Log("Picked `" + target + "` to conquer.");
            // A failed attack still applies its losses, and the method returns false.
            if (Attack(target))
            {
                var pick = new Conquest();
                pick.greatPower = this;
                pick.territory = target;
                target.conquest = pick;
                territories.Add(target);
                target.greatPower = this;

                conquests.Add(pick);

                Log("Conquest of `" + pick.territory + "` successfull.");

                // The conquest event is raised only after the territory is recorded as owned by
                // this power.
                world.CheckEvents("conquest", this, null, pick.territory);

                foreach (var item in pick.territory.unions)
                {
                    item.greatPower.unions.Remove(item);
                    pick.territory.unions.Remove(item);
                    Log("Conquered `" + pick.territory + "` had Economic Union with `" + item.greatPower.name + " of " + item.goods + ".");
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Defence is the owning power's strength, or the national army when the territory is unowned,
    /// raised by 20%. For example, strength 30 against a national army of 10 gives defence 12. The
    /// attack wins with targetStrengthMod 0.4, so 4% of the population dies and the army loses 6%.
    /// </summary>
    public bool Attack(Territory t)
    {
        float targetDefence = 0;

        if (t.greatPower != null)
        {
            //Great power defending.
            targetDefence = t.greatPower.armyStrength;
        }
        else
        {
            //National defence.
            targetDefence = t.GetNationalArmyStrength();
        }

        //Defender advantage.
        targetDefence*=1.2f;

        // Each modifier is the weaker side's strength over the stronger's, or 1 when the divisor is
        // not positive.
        var targetStrengthMod = (this.armyStrength <= 0) ? 1 : Mathf.Min(1, targetDefence / this.armyStrength);
        var selfStrengthMod = (targetDefence <= 0) ? 1 : Mathf.Min(1, this.armyStrength / targetDefence);

        //Cannot measure deaths reliably without calculating for overlaps... so just use total population lost.
        float deathsCommitted = 0, armyLossesCommitted = 0;

        Log("Attacking `" + t.name + "` " + this.armyStrength + " army vs " + targetDefence +" defence " + (t.greatPower != null ? "of `" + t.greatPower.name + "`" : "of national defence") + ".");

        if (targetDefence < armyStrength)
        {
            deathsCommitted = t.population * (0.1f * targetStrengthMod);
            // A winning attack costs the attacker a tenth of (1 - targetStrengthMod) of its army; a
            // failed attack costs a tenth of selfStrengthMod.
            armyLossesCommitted = 0.1f * (1 - targetStrengthMod);
            Log("Attack successful, " + deathsCommitted + " civilian deaths.");
        }
        else
        {
            // Losing with strength 10 against defence 12 gives a selfStrengthMod of about 0.83.
            // About 8.3% of the population then dies, and each army loses about 8.3%.
            deathsCommitted = t.population * (0.1f * selfStrengthMod);
            armyLossesCommitted = 0.1f * selfStrengthMod;
            Log("Attack not successful, " + deathsCommitted + " civilian deaths.");
        }

        Log("Army lost (" + armyLossesCommitted + "): -" + Mathf.CeilToInt(army * armyLossesCommitted) + " army, -"+ Mathf.CeilToInt(awakenedArmy * armyLossesCommitted)+ " awakened");
        // Flooring means that any loss fraction above zero removes at least one unit from an army
        // above zero.
        this.army = Mathf.FloorToInt(this.army * (1-armyLossesCommitted));
        this.awakenedArmy = Mathf.FloorToInt(this.awakenedArmy * (1-armyLossesCommitted));

        //Apply losses.
        t.population -= deathsCommitted;
        // Deaths are tallied as rounded whole numbers on the territory and the world, while the
        // population loses the exact fraction.
        t.unnaturalDeaths+=Mathf.RoundToInt(deathsCommitted);
        world.unnaturalDeaths+=Mathf.RoundToInt(deathsCommitted);

        //Was it a success?
        return targetDefence < armyStrength;
    }

    public int DoEgalitarianCheck(int goods)
    {
        var protestGoods = 0;

        return protestGoods;
    }

    /// <summary>
    /// Passes the message to the world's log with this power as the source.
    /// </summary>
    public void Log(string message)
    {
        world.Log(this, message);
    }
}
