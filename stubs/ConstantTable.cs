// Stand-in for the code's hidden constant table. Its values stay hidden and are not decoded or
// guessed: fa(n) returns n.
public static class ConstantTable
{
    public static int fa(int n)
    {
        return n;
    }
}
