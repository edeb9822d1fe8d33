using System;
using SqueezeCenter;

// Prints each argument URI-decoded, one a line.
foreach (var arg in args)
{
    Console.WriteLine(Util.UriDecode(arg));
}
