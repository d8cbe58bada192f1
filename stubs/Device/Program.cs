// The device stand-in's console: boots the app on a phone stand-in and reads typed commands.
using Device;

var phone = new Phone(args.FirstOrDefault() ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MauiWebApi"));
phone.Boot();
Console.Write(phone.Command("help"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    try { Console.Write(phone.Command(line)); }
    catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
