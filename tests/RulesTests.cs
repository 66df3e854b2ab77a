/*
 * Checks single rules of the yearly simulation on worlds built by hand. Each test makes
 * territories with Land and powers with Power, sets the fields one rule reads, calls one tick or
 * attack, and compares the numbers. No Scene or data file is involved. xUnit makes a fresh
 * instance for each test, and so a fresh World.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The yearly rules of territories and great powers, through the game's own classes and no data files.
public class RulesTests
{
    readonly World world = new GameObject("World").AddComponent<World>();

    GreatPower Power(ExpansionPersonality personality)
    {
        var power = ScriptableObject.CreateInstance<GreatPower>();
        // Names run Power 0, Power 1 and so on, taken from the count before this power is added.
        power.name = "Power " + world.greatPowers.Count;
        power.world = world;
        power.expansionPersonality = personality;
        world.greatPowers.Add(power);
        return power;
    }

    Territory Land(GreatPower owner, float population)
    {
        var territory = ScriptableObject.CreateInstance<Territory>();
        territory.name = "Land " + world.territories.Count;
        territory.world = world;
        territory.population = population;
        // A null owner leaves the land unowned; an owner gets both links, greatPower on the land
        // and the land in its territories list, so each side names the other.
        if (owner != null)
        {
            territory.greatPower = owner;
            owner.territories.Add(territory);
        }
        world.territories.Add(territory);
        return territory;
    }

    [Fact]
    public void TerritoryYearGrowsAndProducesNoMoreIndustryThanItsResources()
    {
        var land = Land(null, 10);
        land.populationGrowth = 0.1f;
        land.resources = 5;

        land.TickStart();

        // A growth of 0.1 takes 10 people to 11.
        Assert.Equal(11, land.population, 3);
        // Services make round(11 × 0.8) = 9; industry would make 9 too but only 5 resources are left.
        Assert.Equal(14, land.goods);
        Assert.Equal(14, land.tickGoodsProduced);
        Assert.Equal(0, land.resources);
    }

    [Fact]
    public void TerritoryYearStarvesWhenUnfedAndBuysTechWithItsSurplus()
    {
        var hungry = Land(null, 10);
        hungry.goods = 4;
        var rich = Land(null, 10);
        rich.goods = 120;

        hungry.TickEnd();
        rich.TickEnd();

        // Ten people with 4 goods end the year at 7 and no goods; the rich land's 120 goods fall
        // to 10 as its tech reaches level 2.
        Assert.Equal(7, hungry.population);
        Assert.Equal(0, hungry.goods);
        Assert.Equal(2, rich.techLevel);
        Assert.Equal(10, rich.goods);
    }

    [Fact]
    public void PowerTaxesItsTerritoriesAndShrinksTheArmyItCannotPay()
    {
        var power = Power(ExpansionPersonality.Isolationalist);
        var land = Land(power, 10);
        land.tickGoodsProduced = 100;
        land.goods = 100;
        land.techLevel = 3;
        power.taxRate = 0.15f;
        power.army = 20;

        power.TickStart();

        // A 0.15 rate on 100 goods produced takes 15 from the land's 100, leaving 85, and the
        // power's tech matches its one land's level of 3.
        Assert.Equal(15, power.tickTaxGoods);
        Assert.Equal(85, land.goods);
        Assert.Equal(3, power.techLevel);

        power.TickEnd();

        // The army of 20 ends at 15, the tax this year brought in, and the rate rises by 0.01.
        Assert.Equal(15, power.army);
        Assert.Equal(0.16f, power.taxRate, 3);
    }

    [Fact]
    public void AttackKillsAndCostsArmyByTheStrengthRatio()
    {
        var attacker = Power(ExpansionPersonality.Isolationalist);
        var weak = Land(null, 40);
        weak.nationalArmyRate = 0.1f;
        var strong = Land(null, 50);
        strong.nationalArmyRate = 0.5f;
        attacker.army = 96;

        // 48 defence against 96: half of a tenth of the people die and the winner loses 5% of its army.
        Assert.True(attacker.Attack(weak));
        Assert.Equal(91, attacker.army);
        // The win costs the 40 people 2; the loss then costs 3 army and 1.517 of the 50 people.
        Assert.Equal(38, weak.population, 3);
        // 91 against 300 defence: the loser's losses and the deaths scale by 91/300.
        Assert.False(attacker.Attack(strong));
        Assert.Equal(88, attacker.army);
        Assert.Equal(48.483f, strong.population, 3);

        // Both losses count as 2, the 1.517 included, and the world sums them to 4.
        Assert.Equal(2, weak.unnaturalDeaths);
        Assert.Equal(2, strong.unnaturalDeaths);
        Assert.Equal(4, world.unnaturalDeaths);
    }

    [Fact]
    public void MilitaristicPowerConquersAWeakNeighbour()
    {
        // The conquest writes one article; this entry lets it be written with no data files
        // loaded.
        world.articlesText["sim1"] = Enumerable.Repeat(string.Empty, 8).ToList();
        var power = Power(ExpansionPersonality.Militaristic);
        var home = Land(power, 10);
        var target = Land(null, 10);
        home.borders.Add(target);
        target.borders.Add(home);
        power.army = 20;
        // An army of 20 and 30 goods of tax this year are enough here for the militaristic power
        // to take its only neighbour.
        power.tickTaxGoods = 30;

        power.TickEnd();

        Assert.Same(power, target.greatPower);
        Assert.Contains(target, power.territories);
        Assert.Same(target, power.conquests.Single().territory);
        Assert.Single(world.articles);
    }

    [Fact]
    public void RecruitsAreTakenFromEachTerritoryByItsShare()
    {
        var power = Power(ExpansionPersonality.Isolationalist);
        var first = Land(power, 10);
        var second = Land(power, 10);
        first.awakened = 600;
        second.awakened = 400;

        power.TickEnd();

        // 1000 awakened at 0.2 recruitment call for 2 units, 100 awakened each.
        Assert.Equal(2, power.awakenedArmy);
        // The 200 awakened leave by share: 120 of the 600 and 80 of the 400.
        Assert.Equal(480, first.awakened);
        Assert.Equal(320, second.awakened);
    }

    [Fact]
    public void DisbandingReturnsAQuarterOfTheDifferenceByShare()
    {
        var power = Power(ExpansionPersonality.Isolationalist);
        var first = Land(power, 10);
        var second = Land(power, 10);
        first.awakened = 27000;
        second.awakened = 18000;
        power.awakenedArmy = 100;

        power.TickEnd();

        // The target is 90 units: a quarter of the 10 too many, floored, is disbanded.
        Assert.Equal(98, power.awakenedArmy);
        // The 2 units return 200 awakened, split 60% and 40% as the territories hold them.
        Assert.Equal(27120, first.awakened);
        Assert.Equal(18080, second.awakened);
    }
}
