// A pair of values (First, Second), as the achievement pop-up queue keeps them.
public class Tuple<TFirst, TSecond>
{
    public TFirst First;
    public TSecond Second;

    public Tuple(TFirst first, TSecond second)
    {
        First = first;
        Second = second;
    }
}

public static class Tuple
{
    public static Tuple<TFirst, TSecond> Create<TFirst, TSecond>(TFirst first, TSecond second)
    {
        return new Tuple<TFirst, TSecond>(first, second);
    }
}
