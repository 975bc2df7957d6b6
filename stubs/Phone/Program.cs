// The app's start on this machine: the text-mode phone stand-in (TextPhone) runs the app, prints
// its screen, then takes one typed command a line until quit or the end of input.
using System;

namespace Phone
{
    static class Program
    {
        static void Main()
        {
            var phone = new TextPhone();
            Console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.Write(phone.Run(line));
        }
    }
}
