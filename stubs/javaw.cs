// Stand-in for the Java runtime's javaw.exe, which can't be had here: it prints the arguments it was started with.
class Javaw
{
    static void Main(string[] args)
    {
        // Only prints its arguments, unlike javaw, which runs Java.
        System.Console.WriteLine("javaw " + string.Join(" ", args));
    }
}
