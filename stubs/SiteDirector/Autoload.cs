// Stand-in for the SiteDirector game: the supply fleet and truck loads, with the game's own values.
namespace SiteDirector.Autoload;

/// <summary>The kinds of goods a truck carries.</summary>
public enum LogisticsKind
{
    Medical,
    Components,
    Materials,
    Rations
}

/// <summary>The game's truck capacities.</summary>
public static class LogisticsMeta
{
    public static int TruckLoad(LogisticsKind kind) => kind switch
    {
        LogisticsKind.Medical => 24,
        LogisticsKind.Components => 14,
        LogisticsKind.Materials => 32,
        LogisticsKind.Rations => 22,
        _ => 12
    };
}

/// <summary>The site: trucks leave on their timers, travel and deliver to its stocks.</summary>
public class GameState
{
    private const float SupplyIntervalSeconds = 12f;
    private const float MatsIntervalSeconds = 20f;

    private float _supplyTripTimer = SupplyIntervalSeconds;
    private float _matsTripTimer = MatsIntervalSeconds;
    private readonly List<SupplyTrip> _supplyTrips = new();

    public float SupplyTripTimer => _supplyTripTimer;

    public float MatsTripTimer => _matsTripTimer;

    public IReadOnlyList<SupplyTrip> SupplyTrips => _supplyTrips;

    public int Supplies { get; private set; }

    public int Materials { get; private set; }

    public void TickSupplyFleet(float dt)
    {
        for (int i = _supplyTrips.Count - 1; i >= 0; i--)
        {
            SupplyTrip trip = _supplyTrips[i];
            trip.Elapsed += dt;
            if (trip.Elapsed >= trip.Duration)
            {
                _supplyTrips.RemoveAt(i);
                DeliverLogistics();
            }
        }

        _supplyTripTimer -= dt;
        if (_supplyTripTimer <= 0f)
        {
            _supplyTrips.Add(new SupplyTrip());
            _supplyTripTimer = SupplyIntervalSeconds;
        }

        _matsTripTimer -= dt;
        if (_matsTripTimer <= 0f)
        {
            _supplyTrips.Add(new SupplyTrip());
            _matsTripTimer = MatsIntervalSeconds;
        }
    }

    public void DeliverLogistics()
    {
        Supplies += 24;
        Materials += 140;
    }

    /// <summary>A truck on the road.</summary>
    public class SupplyTrip
    {
        /// <summary>Travel time in seconds.</summary>
        public float Duration { get; set; } = 10f;

        /// <summary>Seconds under way.</summary>
        public float Elapsed { get; set; }
    }
}
