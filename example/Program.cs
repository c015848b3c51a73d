// The host's part, and no more: each verb builds the real classes and runs one trigger of the
// portal's scheduler or webhook once. The database comes from SQLCONNSTR_Entity.
using System;
using System.IO;
using Newtonsoft.Json;
using Portals.Models;

class Program
{
    static int Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "")
        {
            case "createdb":
                Console.WriteLine(DatabaseScripts.Create(args[1]));
                return 0;
            case "mail":
                new ManageMail().Check();
                return 0;
            case "surveys":
                new ManageTypeForm().Check();
                return 0;
            case "answer":
                new ManageData().UpdateUserMeetingScores(Read(args[1]));
                return 0;
            case "answer1to1":
                new ManageData().UpdateParticpantMeetingAnswer1To1(Read(args[1]));
                return 0;
            case "reports":
                new ManageSendGrid().Check();
                return 0;
        }
        Console.Error.WriteLine("usage: createdb PATH | mail | surveys | answer FILE | answer1to1 FILE | reports");
        return 1;
    }

    static ParticipateAnswer Read(string path)
    {
        return JsonConvert.DeserializeObject<ParticipateAnswer>(File.ReadAllText(path));
    }
}
