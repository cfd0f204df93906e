// Runs the four jobs of ModelingWorker on the in-memory UMKB core and prints what they give and what the core holds.
using Newtonsoft.Json;
using RENRILIO.Favourites.Interfaces;
using RENRILIO.Favourites.Models;
using RENRILIO.Favourites.Services;
using RENRILIO.Favourites.Services.Model.Request;
using UMKBCoreAPI;
using UMKBCoreAPI.Models.Api.Requests;
using UMKBCoreAPI.Models.Api.Requests.Shared;

var core = new MemoryUmkb();
// Creates the user node with a raw modeling request. Logs[0] is its first created node, which in
// an empty core gets id 1 in lib 1.
var user = (await core.Modeling(new RequestModeling
{
    Modeling = new List<FieldsUMKB> { new FieldsUMKB { Lib = 1, Level = "1", Code = "user-1" } }
})).Result.Logs[0];
// Composite ids are id * 10000 + lib, so the user becomes 10001.
var userId = MemoryUmkb.Composite(user.Id, user.Lib);
var worker = new ModelingWorker(core);

void Print<T>(string job, IResult<T> result)
{
    // Null properties are left out of the printed JSON.
    var record = JsonConvert.SerializeObject(result.Result, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
    Console.WriteLine($"{job}: {result.Alert.Code} {result.Alert.Message}\n  {record}");
}

var mis = await worker.CreateMIS(new MIS
{
    userid = userId.ToString(), clinicsCode = "CL-7", clinicsName = "City clinic",
    code = "P-42", name = "Ivanov Ivan", creatorsCode = "EMP-3", creatorsName = "Petrov Petr"
});
Print("CreateMIS", mis);

// CreateMIS returns plain ids, so the composite ids of the creator and the clinic are rebuilt with
// libs 120 and 121: creator "1" gives 10120.
var doctorId = MemoryUmkb.Composite(uint.Parse(mis.Result.creator), 120);
var clinicId = MemoryUmkb.Composite(uint.Parse(mis.Result.clinic), 121);
// The birthdate is milliseconds since the Unix epoch, which is 1990-01-01 here. No doctor name is
// passed because an existing doctor id is given.
var patient = await worker.CreatePatient(new Patient
{
    lastname = "Sidorova", firstname = "Anna", patronymic = "Pavlovna",
    email = "anna@example.org", snils = "112-233-445 95", birthdate = 631152000000
}, userId, doctorId, null, clinicId);
Print("CreatePatient", patient);

patient.Result.email = "anna.s@example.org";
Print("UpdatePatient", await worker.UpdatePatient(patient.Result, userId));

// UpdateDoctor takes the creator's plain id, not the composite one.
Print("UpdateDoctor", await worker.UpdateDoctor(new Doctor
{
    id = mis.Result.creator, fio = "Petrov Petr Ilyich", sex = "m",
    emails = new List<string> { "petrov@example.org" }, phone = new List<string> { "+7 900 000 00 00" }
}, userId));

Console.WriteLine("Nodes in the core:");
foreach (var node in core.Nodes.Values)
{
    Console.WriteLine($"  {node}");
}
