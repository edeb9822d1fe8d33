using System;
using FormsHost;

// Starts the app as a phone would and prints which page it shows.
Host.Init();
var app = new MIVOTOR.App();
Host.Load(app);
Console.WriteLine($"Shown: {Host.ShownPage(app).GetType().Name}");
