/*
 * Checks the four jobs of ModelingWorker against a fresh in-memory MemoryUmkb. Each test asserts
 * the alert code and message a job returns, then the nodes, fields and links the core holds
 * afterwards. Ids are composites of id * 10000 + lib, and the asserts use lib 119 for patients,
 * 120 for doctors or creators and 121 for clinics. The core numbers nodes from 1 in each lib and
 * stores nothing from a request that has an error. So the tests can name expected ids in advance
 * and check that a refused job left no node behind.
 */
using RENRILIO.Favourites.Models;
using RENRILIO.Favourites.Services;
using RENRILIO.Favourites.Services.Model.Request;
using UMKBCoreAPI;
using UMKBCoreAPI.Models.Api.Requests;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using Xunit;

namespace RENRILIO.Favourites.Tests
{
    public class ModelingWorkerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a core that holds
        /// only the user node.
        /// </summary>
        private readonly MemoryUmkb core = new();
        private readonly ModelingWorker worker;
        private readonly ulong userId;

        public ModelingWorkerTests()
        {
            worker = new ModelingWorker(core);
            // The user is the first node of lib 1, so userId is 10001. The first Result is the
            // completed task's and the second is the core's response.
            var user = core.Modeling(new RequestModeling { Modeling = new() { new FieldsUMKB { Lib = 1, Level = "1" } } }).Result.Result.Logs[0];
            userId = MemoryUmkb.Composite(user.Id, user.Lib);
        }

        private static Patient NewPatient() => new Patient { lastname = "Ivanova", firstname = "Olga", patronymic = "Petrovna", email = "olga@example.org" };

        /// <summary>
        /// Joins every value of a field with commas, so a field written twice reads "a,b". A
        /// missing node or field throws KeyNotFoundException and fails the test.
        /// </summary>
        private string Field(ulong node, string field) => string.Join(",", core.Nodes[node].Fields[field]);

        #region CreatePatient

        [Fact]
        public async Task CreatePatient_stores_the_patient_and_a_new_doctor_of_the_user()
        {
            // Doctor id 0 with a name gives a new doctor, stored as the first node of lib 120,
            // which is 10120.
            var result = await worker.CreatePatient(NewPatient(), userId, 0, "Dr. Gray");

            Assert.Equal("200", result.Alert.Code);
            Assert.Equal("10119", result.Result.id);
            // The name field joins the full name, the birthdate and the email with "|". With no
            // birthdate the middle part stays empty.
            Assert.Equal("Ivanova Olga Petrovna||olga@example.org", Field(10119, "name"));
            Assert.Equal("Ivanova Olga Petrovna", Field(10119, "full_name"));
            Assert.Equal("Olga", Field(10119, "firstname"));
            Assert.Equal("Dr. Gray", Field(10120, "name"));
            // The user links to the doctor with relation lib 920 and type 9112, and the doctor
            // links to the patient with relation lib 97 and type 9113.
            Assert.Contains(new Link(920, "9112", 10120), core.Nodes[userId].Links);
            Assert.Contains(new Link(97, "9113", 10119), core.Nodes[10120].Links);
        }

        [Fact]
        public async Task CreatePatient_links_an_existing_doctor_and_clinic_and_refuses_an_unknown_doctor()
        {
            await worker.CreateMIS(new MIS { userid = userId.ToString(), code = "P-1", creatorsCode = "E-1" });
            var patient = NewPatient();
            // Milliseconds since the Unix epoch: 631152000 seconds are 7305 days, which is
            // 1990-01-01.
            patient.birthdate = 631152000000;

            // 10120 and 10121 are the creator and the clinic that CreateMIS just made, passed as
            // composite ids. No doctor name is given, and no new doctor node may appear.
            var result = await worker.CreatePatient(patient, userId, 10120, null, 10121);

            Assert.Equal("200", result.Alert.Code);
            Assert.Equal("20119", result.Result.id);
            Assert.Equal("1990-01-01 00:00:00", Field(20119, "date_birth"));
            Assert.Equal("Ivanova Olga Petrovna|01_01_1990|olga@example.org", Field(20119, "name"));
            Assert.Contains(new Link(97, "9113", 20119), core.Nodes[10120].Links);
            Assert.Contains(new Link(97, "9113", 20119), core.Nodes[10121].Links);
            Assert.False(core.Nodes.ContainsKey(20120));

            // 990120 splits into id 99 of lib 120, which the core does not hold.
            var unknown = await worker.CreatePatient(NewPatient(), userId, 990120);

            Assert.Equal("400", unknown.Alert.Code);
            Assert.StartsWith("Some in modelling-core not working: ", unknown.Alert.Message);
            Assert.Contains("no node 99 of lib 120", unknown.Alert.Message);
            Assert.Null(unknown.Result.id);
            // The core dropped the whole request, so the patient that would have been 30119 was
            // not stored either.
            Assert.False(core.Nodes.ContainsKey(30119));
        }

        #endregion CreatePatient

        #region UpdatePatient

        [Fact]
        public async Task UpdatePatient_replaces_the_fields_and_rebuilds_the_name()
        {
            var patient = (await worker.CreatePatient(NewPatient(), userId, 0, "Dr. Gray")).Result;
            patient.firstname = "Olesya";
            patient.fio = "Ivanova Olesya Petrovna";
            // A birthdate of 0 is the epoch itself and so gives 01_01_1970, unlike a birthdate
            // that was never set.
            patient.birthdate = 0;

            var result = await worker.UpdatePatient(patient, userId);

            Assert.Equal("200", result.Alert.Code);
            // The name is rebuilt from the new full name and date, while the email stays as
            // created.
            Assert.Equal("Ivanova Olesya Petrovna|01_01_1970|olga@example.org", Field(10119, "name"));
            Assert.Equal("Olesya", Field(10119, "firstname"));
            Assert.Equal("Ivanova Olesya Petrovna", Field(10119, "full_name"));
            Assert.Equal("1970-01-01 00:00:00", Field(10119, "date_birth"));
        }

        [Fact]
        public async Task UpdatePatient_of_a_patient_the_core_does_not_hold_is_refused()
        {
            // 990119 splits into id 99 of lib 119. Afterwards the core keeps only the user node.
            var result = await worker.UpdatePatient(new Patient { id = "990119", lastname = "Ivanova" }, userId);

            Assert.Equal("400", result.Alert.Code);
            Assert.Contains("no node 99 of lib 119", result.Alert.Message);
            Assert.Single(core.Nodes);
        }

        #endregion UpdatePatient

        #region UpdateDoctor

        [Fact]
        public async Task UpdateDoctor_writes_the_doctors_fields()
        {
            await worker.CreatePatient(NewPatient(), userId, 0, "Dr. Gray");

            // Doctor ids here are plain ids, so "1" names node 10120, and fields use their own
            // keys such as firstName and SNILS.
            var result = await worker.UpdateDoctor(new Doctor
            {
                id = "1", fio = "Gray Meredith", fname = "Meredith", sex = "f", snils = "123",
                diploms = new() { "D-1" }, licenses = new() { "L-1" }, emails = new() { "gray@example.org" }, phone = new() { "555" }
            }, userId);

            Assert.Equal("200", result.Alert.Code);
            Assert.Equal("Gray Meredith", Field(10120, "full_name"));
            Assert.Equal("Meredith", Field(10120, "firstName"));
            Assert.Equal("f", Field(10120, "sex"));
            Assert.Equal("123", Field(10120, "SNILS"));
            Assert.Equal("D-1", Field(10120, "diplom_number"));
            Assert.Equal("L-1", Field(10120, "certificate_number"));
            Assert.Equal("gray@example.org", Field(10120, "email"));
            Assert.Equal("555", Field(10120, "phone"));
        }

        [Fact]
        public async Task UpdateDoctor_adds_list_fields_replaces_the_others_and_refuses_bad_ids()
        {
            await worker.CreatePatient(NewPatient(), userId, 0, "Dr. Gray");
            await worker.UpdateDoctor(new Doctor { id = "1", fio = "Gray", emails = new() { "a@example.org" } }, userId);

            // MemoryUmkb appends a value only for an entry of Mode 2 and replaces the field
            // otherwise. So the asserts below hold only if emails are sent with Mode 2 and the
            // full name without it.
            var result = await worker.UpdateDoctor(new Doctor { id = "1", fio = "Grey", emails = new() { "b@example.org" } }, userId);

            Assert.Equal("200", result.Alert.Code);
            Assert.Equal("Grey", Field(10120, "full_name"));
            Assert.Equal("a@example.org,b@example.org", Field(10120, "email"));

            // A doctor id that is not a number is refused with 400.
            var notANumber = await worker.UpdateDoctor(new Doctor { id = "Gray", fio = "X" }, userId);
            Assert.Equal(("400", "Invalid Id"), (notANumber.Alert.Code, notANumber.Alert.Message));

            // An unknown doctor gives 500 here, whereas an unknown doctor in CreatePatient gives
            // 400. The full name still reads Grey, so nothing of the refused request was stored.
            var unknown = await worker.UpdateDoctor(new Doctor { id = "99", fio = "X" }, userId);
            Assert.Equal("500", unknown.Alert.Code);
            Assert.Contains("no node 99 of lib 120", unknown.Alert.Message);
            Assert.Equal("Grey", Field(10120, "full_name"));
        }

        #endregion UpdateDoctor

        #region CreateMIS

        [Fact]
        public async Task CreateMIS_without_clinic_stores_clinic_patient_and_creator()
        {
            var result = await worker.CreateMIS(new MIS
            {
                userid = userId.ToString(), clinicsCode = "CL-1", clinicsName = "Clinic", code = "P-1", name = "Patient", creatorsCode = "E-1", creatorsName = "Creator"
            });

            Assert.Equal("200", result.Alert.Code);
            // Result ids are plain ids, each the first of its lib.
            Assert.Equal(("1", "1", "1"), (result.Result.PatientId, result.Result.clinic, result.Result.creator));
            Assert.Equal(("CL-1", "Clinic"), (core.Nodes[10121].Code, Field(10121, "name")));
            Assert.Equal(("P-1", "Patient"), (core.Nodes[10119].Code, Field(10119, "name")));
            Assert.Equal(("E-1", "Creator"), (core.Nodes[10120].Code, Field(10120, "name")));
            Assert.Contains(new Link(920, "9112", 10121), core.Nodes[userId].Links);
            // Assert.Equal compares the link lists in order, so the clinic must link the patient
            // before the creator.
            Assert.Equal(new[] { new Link(97, "9113", 10119), new Link(97, "9113", 10120) }, core.Nodes[10121].Links);
            Assert.Contains(new Link(97, "9113", 10119), core.Nodes[10120].Links);
        }

        [Fact]
        public async Task CreateMIS_refuses_a_bad_user_and_bad_data()
        {
            var badUser = await worker.CreateMIS(new MIS { userid = "user", code = "P-1" });
            Assert.Equal(("400", "invalid USERID"), (badUser.Alert.Code, badUser.Alert.Message));

            // A userid that is not a number is refused, and so is a clinic id that is not a
            // number, as invalid data. No node is stored.
            var badClinic = await worker.CreateMIS(new MIS { userid = userId.ToString(), clinic = "clinic", creator = "10120", code = "P-1" });
            Assert.Equal(("400", "invalid data"), (badClinic.Alert.Code, badClinic.Alert.Message));
            Assert.Single(core.Nodes);
        }

        [Fact]
        public async Task CreateMIS_in_an_existing_clinic_adds_a_patient_or_a_creator_of_an_existing_patient()
        {
            await worker.CreateMIS(new MIS { userid = userId.ToString(), code = "P-1" });

            // The clinic is named by its composite id 10121, while the result gives it back as the
            // plain id 1.
            var newPatient = await worker.CreateMIS(new MIS { userid = userId.ToString(), clinic = "10121", code = "P-2", creatorsCode = "E-2" });

            Assert.Equal("200", newPatient.Alert.Code);
            Assert.Equal(("2", "1", "1"), (newPatient.Result.PatientId, newPatient.Result.clinic, newPatient.Result.creator));
            Assert.Equal("P-2", core.Nodes[20119].Code);
            Assert.Contains(new Link(97, "9113", 20119), core.Nodes[10121].Links);
            Assert.Contains(new Link(97, "9113", 10120), core.Nodes[10121].Links);
            Assert.Contains(new Link(97, "9113", 20119), core.Nodes[10120].Links);

            // An existing patient is named by its composite id. Creator E-3 becomes the second
            // node of lib 120, which is 20120.
            var existingPatient = await worker.CreateMIS(new MIS { userid = userId.ToString(), clinic = "10121", id = "20119", creatorsCode = "E-3" });

            Assert.Equal("200", existingPatient.Alert.Code);
            Assert.Equal(("2", "2"), (existingPatient.Result.id, existingPatient.Result.creator));
            Assert.Equal("E-3", core.Nodes[20120].Code);
            Assert.Contains(new Link(97, "9113", 20120), core.Nodes[10121].Links);
            Assert.Contains(new Link(97, "9113", 20119), core.Nodes[20120].Links);

            // With an existing patient and no creator code, the job is refused and no creator node
            // is made.
            var noCreator = await worker.CreateMIS(new MIS { userid = userId.ToString(), clinic = "10121", id = "20119" });

            Assert.Equal(("500", "Make doctor"), (noCreator.Alert.Code, noCreator.Alert.Message));
            Assert.False(core.Nodes.ContainsKey(30120));
        }

        [Fact]
        public async Task CreateMIS_with_clinic_and_creator_links_the_new_patient_to_both()
        {
            await worker.CreateMIS(new MIS { userid = userId.ToString(), code = "P-1", creatorsCode = "E-1" });

            // Clinic and creator are both given as composite ids of the nodes the first call made.
            var result = await worker.CreateMIS(new MIS { userid = userId.ToString(), clinic = "10121", creator = "10120", code = "P-2", name = "Second" });

            Assert.Equal("200", result.Alert.Code);
            Assert.Equal(("2", "1", "1"), (result.Result.PatientId, result.Result.clinic, result.Result.creator));
            Assert.Equal(("P-2", "Second"), (core.Nodes[20119].Code, Field(20119, "name")));
            Assert.Contains(new Link(97, "9113", 20119), core.Nodes[10121].Links);
            Assert.Contains(new Link(97, "9113", 20119), core.Nodes[10120].Links);
        }

        #endregion CreateMIS
    }
}
