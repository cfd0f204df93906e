/*
 * Builds modeling requests that create or update patients, doctors and clinics and the links
 * between them, and sends each request to the injected IUmkbAsync service with a single Modeling
 * call. Each operation fills a RequestModeling with FieldsUMKB entries (the entities, their name
 * and attribute children, and link entries), awaits the service, then reads new ids from the
 * response logs by Lib number (119 patient, 120 doctor or employee, 121 clinic). Composite ids
 * pack the lib into the low four decimal digits and the entity id above them: GetLibId splits
 * them, and CreatePatient builds one as id * 10000 + 119. Within one request a local Number
 * counter is passed by ref to every link helper. The public methods CreatePatient, UpdatePatient,
 * UpdateDoctor and CreateMIS are the entry points; the private CreatePatient, RenamePatient and
 * EditDoc do the work.
 */
using RENRILIO.Favourites.Interfaces;
using RENRILIO.Favourites.Models;
using RENRILIO.Favourites.Services.Model.Request;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using UMKBCoreAPI.Assistance;
using UMKBCoreAPI.Interfaces.Controllers;
using UMKBCoreAPI.Models.Api.Requests;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Shared;
using UMKBCoreAPI.Models.Api.Responses.Umkb;

namespace RENRILIO.Favourites.Services
{
    public class ModelingWorker
    {
        /// <summary>
        /// The service is the only state and is shared by all operations; each operation makes at
        /// most one Modeling call on it.
        /// </summary>
        private readonly IUmkbAsync umkbAsync;

        /// <summary>
        /// The dependency is stored as given, with no null check, so a null service fails only at
        /// the first Modeling call.
        /// </summary>
        public ModelingWorker(IUmkbAsync umkbAsync)
        {
            this.umkbAsync = umkbAsync;
        }

        #region Static helpers

        /// <summary>
        /// Словарь для сопоставления полей реквеста с именами атрибутов 
        /// </summary>
        private static ImmutableDictionary<string, (string Model, string field, int UMKBActionMode)> FieldSelector = new Dictionary<string, (string Model, string field, int UMKBActionMode)>()
        {
            {"fio",("varchar","full_name", 3)},
            {"fname",("varchar","firstName", 3)},
            {"lname",("varchar","lastName", 3)},
            {"patronymic",("varchar","middleName", 3)},
            {"sex",("varchar","sex", 3)},
            {"snils",("varchar","SNILS", 3)},
            {"diploms",("varchar","diplom_number", 2)},
            {"licenses",("varchar","certificate_number", 2)},
            {"emails",("varchar","email", 2)},
            {"phone",("varchar","phone", 2)},
        }.ToImmutableDictionary();

        /// <summary>
        /// Looks up the request field name in FieldSelector and, on a match, fills an "add" entry
        /// with the table's model, attribute name and mode, plus the value, lib and id. For
        /// example, MakeSat("emails", "x", 42, 120) gives Model "varchar", Field "email", Mode 2
        /// and MasterId "42". An unknown name returns a FieldsUMKB with none of these set.
        /// </summary>
        internal static FieldsUMKB MakeSat(string name, string value, ulong id, ushort lib)
        {
            var x = new FieldsUMKB();

            // The lookup is case-sensitive, so "FIO" would miss where "fio" matches.
            if (FieldSelector.TryGetValue(name, out var q))
            {
                x.Mode = q.UMKBActionMode;
                x.Value = value;
                x.Action = "add";
                x.Field = q.field;
                x.Model = q.Model;
                x.Lib = lib;
                x.MasterId = id.ToString();
            }
            return x;
        }

        /// <summary>
        /// Превращает id в Lib пару
        /// </summary>
        private static uint[] GetLibId(ulong compositeId)
        {
            // Index 0 receives the low four decimal digits, which hold the lib, and index 1
            // receives the rest, which is the entity id. For example, 12340119 gives units[0] =
            // 119 and units[1] = 1234, the reverse of the id * 10000 + 119 form that CreatePatient
            // builds.
            var units = new uint[2];

            units[0] = (uint)(compositeId % 10000);
            units[1] = (uint)((compositeId - units[0]) / 10000);
            return units;
        }

        /// <summary>
        /// Returns false when the string is not a valid ulong; res then stays a two-element array
        /// of zeros. Callers branch on the return value rather than on the array.
        /// </summary>
        private static bool GetLibId(string compositeId, out uint[] res)
        {
            res = new uint[2];
            if (ulong.TryParse(compositeId, out var q))
            {
                res = GetLibId(q);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites Pat.name as a side effect and also returns it. The format is "last first
        /// patronymic|dd_MM_yyyy|email", with the middle part left empty when there is no
        /// birthdate. The birthdate is read as milliseconds after the Unix epoch, so adding
        /// 86400000 moves the date one day later. Missing name parts leave their separating spaces
        /// in the string.
        /// </summary>
        private static string MakeName(Patient Pat)
        {
            if (Pat.birthdate.HasValue)
            {
                var birthDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(Pat.birthdate.Value);

                Pat.name = $"{Pat.lastname} {Pat.firstname} {Pat.patronymic}|{birthDate.ToString("dd_MM_yyyy")}|{Pat.email}";
            }
            else
            {
                Pat.name = $"{Pat.lastname} {Pat.firstname} {Pat.patronymic}||{Pat.email}";
            }

            return Pat.name;
        }

        #endregion Static helpers

        #region Create Patient

        /// <summary>
        /// Создать нового пациента
        /// </summary>
        private async Task<IResult<Patient>> CreatePatient(Patient patient,
                 ulong userId, ulong doctorId, ulong? clinicId, string doctorName)
        {
            // Sends one Mode 1 request that creates a patient entity (lib 119, level 3001) and
            // links it to a doctor. If doctorId is 0, a new doctor entity (lib 120) is created
            // with a name and a link to the user; otherwise the link points at the existing
            // doctor. The request also carries an optional clinic link, a birth date, a name and
            // the non-empty attributes. On success, patient.id is set to a composite id built from
            // the patient's log entry.
            FavouritesResult<Patient> result = new FavouritesResult<Patient>();

            // The result holds the same patient object, so the later changes to name, fio and id
            // show in the returned result.
            result.Result = patient;

            var req = new RequestModeling()
            {
                Mode = 1,
                Cache = true,
                Modeling = new List<FieldsUMKB>()
            };
            // Pat takes CsvId "0" and moves Number to 1. After that, Number is passed by ref to
            // the link helpers, so every link in this request shares the one counter.
            var Number = 0;

            // Both ids are split into [lib, id]. When doctorId is 0 its units are both zero and
            // are not used, because that branch only reads userIdUnits.
            uint[] doctorIdUnits = GetLibId(doctorId);
            uint[] userIdUnits = GetLibId(userId);
            FieldsUMKB Pat = new FieldsUMKB()
            {
                Lib = 119,
                Level = "3001",
                CsvId = (Number++).ToString(),
                Model = "bel",
                Action = "add"
            };
            req.Modeling.Add(Pat);


            FieldsUMKB DocName = null;
            FieldsUMKB DocInverse = null;
            FieldsUMKB BelBetweenDoc = null;

            //Новый док
            if (doctorId == 0)
            {
                DocName = new FieldsUMKB()
                {
                    Lib = 120,
                    Level = "952",
                };
                var usname = DocName.CrChildName(doctorName, "name", "ru");
                // Links the new doctor entity to the user, passing the user's id half and its lib
                // cast to ushort. The AddRange below puts the doctor first, then this link, then
                // its name child.
                DocInverse = DocName.BelAddInverse(userIdUnits[1], null, (ushort)userIdUnits[0], 920, 9112, ref Number);
                req.Modeling.AddRange(new List<FieldsUMKB>() { DocName, DocInverse, usname });

                // Both the doctor and the patient are new and have no ids yet, so this link is
                // built from the two entries themselves.
                BelBetweenDoc = DocName.BelCreateBetween(Pat, "9113", 97, ref Number);
            }
            else
            {
                // For an existing doctor, the link passes the doctor's id half first and its lib
                // half second, cast to ushort.
                BelBetweenDoc = Pat.BelAddInverse(doctorIdUnits[1], null, (ushort)doctorIdUnits[0], 97, 9113, ref Number);
            }

            // Added after the doctor entries in both branches.
            req.Modeling.Add(BelBetweenDoc);

            // рождение
            if (patient.birthdate.HasValue)
            {
                // The birthdate uses the same epoch conversion as MakeName. The name string is
                // built inline in the same format MakeName produces, and it also adds a date_birth
                // child.
                var birthDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(patient.birthdate.Value);
                var bd = Pat.CrChildDate(birthDate, "date_birth");
                req.Modeling.Add(bd);
                patient.name = $"{patient.lastname} {patient.firstname} {patient.patronymic}|{birthDate.ToString("dd_MM_yyyy")}|{patient.email}";
            }
            else
            {
                patient.name = $"{patient.lastname} {patient.firstname} {patient.patronymic}||{patient.email}";
            }

            // The fallback joins the three name parts with spaces, so even with all of them null
            // fio becomes "  ". The full_name check below therefore always passes.
            if (string.IsNullOrEmpty(patient.fio))
            {
                patient.fio = $"{patient.lastname} {patient.firstname} {patient.patronymic}";
            }

            // A clinic id of 0 is treated the same as no clinic. Otherwise
            // IdConverter.ParseUlongId supplies the id and lib for the link.
            if (clinicId.HasValue && clinicId.Value != 0)
            {
                var q = IdConverter.ParseUlongId(clinicId.Value);
                req.Modeling.Add(Pat.BelAddInverse(q.id, null, q.lib, 97, 9113, ref Number));
            }
            // Uses the patient.name set above, in either the birthdate or the no-birthdate format.
            var name = Pat.CrChildName(patient.name, "name", "ru");
            req.Modeling.Add(name);

            if (patient.fio is not null && patient.fio != string.Empty)
            {
                var fios = Pat.AddNewVarcharTo(patient.fio, null, "full_name", 119);
                req.Modeling.Add(fios);
            }

            // Each attribute below is added only when its value is neither null nor empty, so
            // blank fields are not sent.
            if (patient.firstname is not null && patient.firstname != string.Empty)
            {
                var fstname = Pat.AddNewVarcharTo(patient.firstname, null, "firstname", 119);
                req.Modeling.Add(fstname);
            }
            if (patient.lastname is not null && patient.lastname != string.Empty)
            {
                var lname = Pat.AddNewVarcharTo(patient.lastname, null, "lastname", 119);
                req.Modeling.Add(lname);
            }
            if (patient.patronymic is not null && patient.patronymic != string.Empty)
            {
                var ptrnm = Pat.AddNewVarcharTo(patient.patronymic, null, "patronymic", 119);
                req.Modeling.Add(ptrnm);
            }
            if (patient.email is not null && patient.email != string.Empty)
            {
                var email = Pat.AddNewVarcharTo(patient.email, null, "email", 119);
                req.Modeling.Add(email);
            }
            if (patient.snils is not null && patient.snils != string.Empty)
            {
                var snils = Pat.AddNewVarcharTo(patient.snils, null, "snils", 119);
                req.Modeling.Add(snils);
            }

            var red = await umkbAsync.Modeling(req);

            var alert = new Alert();
            result.Alert = alert;

            // Success needs a log entry for Lib 119 with non-zero Id and Lib. The new composite id
            // is then Id * 10000 + 119, so Id 1234 becomes "12340119".
            if (red.Result != null && red.Result.Logs != null)
            {
                var par = red.Result.Logs.Find(x => x.Lib == 119);

                var Id = "";
                if (par != null && par.Id != 0 && par.Lib != 0)
                {
                    Id = ((par.Id * 10000) + 119).ToString();
                }
                if (!string.IsNullOrEmpty(Id))
                {
                    patient.id = Id;
                    alert.Ok();
                }
                else
                {
                    alert.BadRequest("Some in modelling-core not working: " + red.Result.Coment, true);
                }
            }
            else
            {
                // red.Result may be null here, so Coment is read with ?. and the message then ends
                // with no comment text.
                alert.BadRequest("Some in modelling-core not working: " + red.Result?.Coment, true);
            }

            return result;
        }

        /// <summary>
        /// Sends one Mode 3 "add" request against an existing patient, addressed by the lib and id
        /// parsed from patient.id. When rebuildName is true, MakeName recomputes the name and
        /// overwrites patient.name; otherwise the stored name is sent unchanged. Only non-empty
        /// attributes are sent, so this method cannot clear a field.
        /// </summary>
        private async Task<IResult<Patient>> RenamePatient(Patient patient, int user, bool rebuildName = true)
        {
            FavouritesResult<Patient> result = new FavouritesResult<Patient>();

            var req = new RequestModeling()
            {
                Modeling = new List<FieldsUMKB>()
            };

            var q = IdConverter.ParseUlongId(patient.id);
            var lib = q.lib;
            var id = q.id;
            if (rebuildName)
            {
                req.Modeling.Add(ModelingHelper.CrNewNamesStrong(lib, id.ToString(), MakeName(patient), "name", "ru", "add", 3));
            }
            else
            {
                req.Modeling.Add(ModelingHelper.CrNewNamesStrong(lib, id.ToString(), patient.name, "name", "ru", "add", 3));
            }

            if (!string.IsNullOrEmpty(patient.firstname))
            {
                req.Modeling.Add(ModelingHelper.CrNewVarcharStrong(patient.firstname, null, "firstname", lib, id.ToString()));
            }
            if (!string.IsNullOrEmpty(patient.lastname))
            {
                req.Modeling.Add(ModelingHelper.CrNewVarcharStrong(patient.lastname, null, "lastname", lib, id.ToString()));
            }
            if (!string.IsNullOrEmpty(patient.patronymic))
            {
                req.Modeling.Add(ModelingHelper.CrNewVarcharStrong(patient.patronymic, null, "patronymic", lib, id.ToString()));
            }

            if (patient.birthdate.HasValue)
            {
                var birthDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(patient.birthdate.Value);
                // Unlike CreatePatient's date child, the date here is sent as a "yyyy-MM-dd
                // HH:mm:ss" string.
                req.Modeling.Add(ModelingHelper.DateCreateStrong(birthDate.ToString("yyyy-MM-dd HH:mm:ss"), "date_birth", lib, id.ToString(), "add", 3));
            }

            if (!string.IsNullOrEmpty(patient.snils))
            {
                req.Modeling.Add(ModelingHelper.CrNewVarcharStrong(patient.snils, null, "snils", lib, id.ToString()));
            }
            if (!string.IsNullOrEmpty(patient.fio))
            {
                req.Modeling.Add(ModelingHelper.CrNewVarcharStrong(patient.fio, null, "full_name", lib, id.ToString()));
            }
            if (!string.IsNullOrEmpty(patient.email))
            {
                req.Modeling.Add(ModelingHelper.CrNewVarcharStrong(patient.email, null, "email", lib, id.ToString()));
            }

            // Modeling[0] always exists, because both branches above add the name entry first. Its
            // Mode, and the request-level settings, are assigned after the list is built.
            req.Cache = true; req.Modeling[0].Mode = 3;
            req.Mode = 3;
            req.User = user;
            req.Action = "add";
            var red = await umkbAsync.Modeling(req);

            // The service's Alert is returned as it is. Unlike CreatePatient and EditDoc, this
            // method does not check the response logs or errors.
            result.Alert = red.Alert;
            result.Result = patient;

            return result;
        }

        /// <summary>Редактировать данные доктора</summary>
        private async Task<IResult<Doctor>> EditDoc(Doctor doctor, int? user)
        {
            // Builds a Mode 3 "add" request for an existing doctor. A null user becomes 0.
            var req = new RequestModeling()
            {
                Modeling = new List<FieldsUMKB>()
            };
            req.Mode = 3;
            if (user.HasValue)
            {
                req.User = user.Value;
            }
            else
            {
                req.User = 0;
            }
            req.Cache = true;

            req.Action = "add";

            // The parsed id is cast to uint and used as the master id without being split into lib
            // and id; lib 120 is passed separately on every entry.
            if (ulong.TryParse(doctor.id, out var parsedId))
            {
                var id = (uint)parsedId;

                // Each scalar is sent when it is not null, so empty strings are still sent, unlike
                // in RenamePatient. Field names and modes come from FieldSelector: mode 3 for
                // these scalars and mode 2 for the list fields below.
                if (doctor.fio != null) { req.Modeling.Add(MakeSat("fio", doctor.fio, id, 120)); }
                if (doctor.fname != null) { req.Modeling.Add(MakeSat("fname", doctor.fname, id, 120)); }
                if (doctor.lname != null) { req.Modeling.Add(MakeSat("lname", doctor.lname, id, 120)); }
                if (doctor.patronymic != null) { req.Modeling.Add(MakeSat("patronymic", doctor.patronymic, id, 120)); }
                if (doctor.sex != null) { req.Modeling.Add(MakeSat("sex", doctor.sex, id, 120)); }
                if (doctor.snils != null) { req.Modeling.Add(MakeSat("snils", doctor.snils, id, 120)); }

                // Every non-null item becomes its own entry, so three diplomas give three
                // "diplom_number" entries. Null items are skipped, and an empty list adds nothing.
                if (doctor.diploms != null)
                {
                    if (doctor.diploms.Count > 0)
                    {
                        foreach (var item in doctor.diploms)
                        {
                            if (item != null ) { req.Modeling.Add(MakeSat("diploms", item, id, 120)); }
                        }
                    }
                }

                if (doctor.licenses != null)
                {
                    if (doctor.licenses.Count > 0)
                    {
                        foreach (var item in doctor.licenses)
                        {
                            if (item != null) { req.Modeling.Add(MakeSat("licenses", item, id, 120)); }
                        }
                    }
                }

                if (doctor.emails != null)
                {
                    if (doctor.emails.Count > 0)
                    {
                        foreach (var item in doctor.emails)
                        {
                            if (item != null) { req.Modeling.Add(MakeSat("emails", item, id, 120)); }
                        }
                    }
                }

                if (doctor.phone != null)
                {
                    if (doctor.phone.Count > 0)
                    {
                        foreach (var item in doctor.phone)
                        {
                            if (item != null) { req.Modeling.Add(MakeSat("phone", item, id, 120)); }
                        }
                    }
                }
            }
            else
            {
                // An unparsable id returns code 400 with no Result and makes no service call.
                return new FavouritesResult<Doctor>()
                {
                    Alert = new Alert()
                    {
                        Code = "400",
                        Message = "Invalid Id"
                    },
                };
            }
            var red = await umkbAsync.Modeling(req);

            var result = new FavouritesResult<Doctor>()
            {
                Alert = new Alert(),
                Result = doctor
            };

            // Success means TotalError is 0. In both outcomes the alert message is replaced by the
            // service's Coment. A missing Result is reported as an internal error with message
            // "ModError".
            if (red.Result != null)
            {
                if (red.Result.TotalError == 0)
                {
                    result.Alert.Ok();
                }
                else
                {

                    result.Alert.InternalError();
                }
                result.Alert.Message = red.Result.Coment;
                return result;
            }
            else
            {
                result.Alert.InternalError("ModError");
                return result;
            }
        }

        #endregion Create Patient



        /// <summary>
        /// Picks one of three paths, and each path requires userid to parse as a composite id. If
        /// clinic is null, it creates a clinic (lib 121), a patient, and optionally an employee. If
        /// creator is null and clinic parses, it either creates a patient under that clinic or
        /// links a new employee to an existing patient. If clinic and creator both parse, it
        /// creates a patient linked to both. Cr is changed in place and returned: clinic, creator
        /// and id are replaced by their bare id halves, and ids found in the logs are written back.
        /// </summary>
        public async Task<IResult<MIS>> CreateMIS(MIS Cr)
        {
            var req = new RequestModeling()
            {
                Modeling = new List<FieldsUMKB>()
            };
            req.Mode = 1;
            req.Cache = true;
            var Number = 0;

            // Users receives [lib, id] for the user, with Users[1] as the id and Users[0] as the
            // lib.
            if (Cr.userid != null && GetLibId(Cr.userid, out var Users))
            {
                if (Cr.clinic == null)
                {
                    FieldsUMKB clinic = new FieldsUMKB()
                    {
                        Lib = 121,
                        Level = "950",
                        Code = Cr.clinicsCode
                    };
                    FieldsUMKB Pat = new FieldsUMKB()
                    {
                        Lib = 119,
                        Level = "3001",
                        Code = Cr.code
                    };
                    // The first link ties the new clinic to the user. The second ties the clinic
                    // to the new patient; both are new, so it is built from the two entries.
                    var PatInClinicInverse = clinic.BelAddInverse(Users[1], null, (ushort)Users[0], 920, 9112, ref Number);
                    var PatInClinic = clinic.BelCreateBetween(Pat, "9113", 97, ref Number);
                    req.Modeling.AddRange(new List<FieldsUMKB>() { clinic, Pat, PatInClinicInverse, PatInClinic });

                    // The employee and its links are added only when creatorsCode is non-empty,
                    // and its name only when creatorsName is set.
                    if (Cr.creatorsCode != null && Cr.creatorsCode != string.Empty)
                    {
                        FieldsUMKB Emp = new FieldsUMKB()
                        {
                            Lib = 120,
                            Level = "952",
                            Code = Cr.creatorsCode
                        };
                        //Сотрудник приписан к организации
                        var EmpInClinic = clinic.BelCreateBetween(Emp, "9113", 97, ref Number);

                        var PatInEmp = Emp.BelCreateBetween(Pat, "9113", 97, ref Number);
                        req.Modeling.AddRange(new List<FieldsUMKB>() { Emp, EmpInClinic, PatInEmp });
                        if (Cr.creatorsName != null)
                        {
                            req.Modeling.Add(Emp.CrChildName(Cr.creatorsName, "name", "ru"));
                        }
                    }

                    if (Cr.clinicsName != null)
                    {
                        req.Modeling.Add(clinic.CrChildName(Cr.clinicsName, "name", "ru"));
                    }
                    if (Cr.name != null)
                    {
                        req.Modeling.Add(Pat.CrChildName(Cr.name, "name", "ru"));
                    }

                    // The log lookups use their matches directly, so a response with no Result or
                    // no matching Lib entry throws here instead of returning an alert.
                    var red = await umkbAsync.Modeling(req);
                    // PatientId receives the raw log Id, not the id * 10000 + lib form that
                    // CreatePatient returns.
                    Cr.PatientId = red.Result.Logs.Find(x => x.Lib == 119).Id.ToString();

                    if (Cr.creator == null && Cr.creatorsCode != null)
                    {
                        Cr.creator = red.Result.Logs.Find(x => x.Lib == 120).Id.ToString();
                    }
                    if (Cr.clinic == null)
                    {
                        Cr.clinic = red.Result.Logs.Find(x => x.Lib == 121).Id.ToString();
                    }

                    return new FavouritesResult<MIS>() { Alert = red.Alert, Result = Cr };
                }

                // Here creator is null. This branch returns on every outcome, so later code always
                // sees a non-null creator.
                if (Cr.creator == null)
                {
                    if (Cr.clinic != null && GetLibId(Cr.clinic, out var cliId))
                    {
                        // A new patient is created only when the request has no patient id but has
                        // a code.
                        if (Cr.id == null && Cr.code != null)
                        {
                            // Cr.clinic becomes the bare id half, so the returned object no longer
                            // carries the clinic's lib digits.
                            Cr.clinic = cliId[1].ToString();
                            FieldsUMKB Pat = new FieldsUMKB()
                            {
                                Lib = 119,
                                Level = "3001",
                                Code = Cr.code
                            };

                            // Links the new patient to the existing clinic, using the clinic's id
                            // half and lib half.
                            var PatInClinic = Pat.BelAddInverse(cliId[1], null,(ushort) cliId[0], 97, 9113, ref Number);
                            req.Modeling.AddRange(new List<FieldsUMKB>() { Pat, PatInClinic });

                            if (Cr.creatorsCode != null && Cr.creatorsCode != string.Empty)
                            {
                                FieldsUMKB Emp = new FieldsUMKB()
                                {
                                    Lib = 120,
                                    Level = "952",
                                    Code = Cr.creatorsCode
                                };

                                var EmpInClinic = Emp.BelAddInverse(cliId[1], null, (ushort)cliId[0], 97, 9113, ref Number);
                                var PatInEmp = Emp.BelCreateBetween(Pat, "9113", 97, ref Number);
                                req.Modeling.AddRange(new List<FieldsUMKB>() { Emp, EmpInClinic, PatInEmp });
                                if (Cr.creatorsName != null)
                                {
                                    req.Modeling.Add(Emp.CrChildName(Cr.creatorsName, "name", "ru"));
                                }
                            }

                            if (Cr.name != null)
                            {
                                req.Modeling.Add(Pat.CrChildName(Cr.name, "name", "ru"));
                            }

                            var red = await umkbAsync.Modeling(req);
                            Cr.PatientId = red.Result.Logs.Find(x => x.Lib == 119).Id.ToString();

                            if (Cr.creator == null && Cr.creatorsCode != null)
                            {
                                Cr.creator = red.Result.Logs.Find(x => x.Lib == 120).Id.ToString();
                            }
                            if (Cr.clinic == null)
                            {
                                Cr.clinic = red.Result.Logs.Find(x => x.Lib == 121).Id.ToString();
                            }

                            return new FavouritesResult<MIS>() { Alert = red.Alert, Result = Cr };
                        }
                        else
                        {
                            // For an existing patient, only an employee and its links are sent;
                            // without creatorsCode, no request is made.
                            if (Cr.id != null && GetLibId(Cr.id, out var patientId))
                            {
                                Cr.clinic = cliId[1].ToString();
                                Cr.id = patientId[1].ToString();
                                if (Cr.creatorsCode != null && Cr.creatorsCode != string.Empty)
                                {
                                    FieldsUMKB Emp = new FieldsUMKB()
                                    {
                                        Lib = 120,
                                        Level = "952",
                                        Code = Cr.creatorsCode
                                    };
                                    var EmpInClinic = Emp.BelAddInverse(cliId[1], null, (ushort)cliId[0], 97, 9113, ref Number);

                                    // Unlike the other links on this path, this one is built with
                                    // BelAdd, using the patient's id half and lib half.
                                    var PatInEmp = Emp.BelAdd(patientId[1], null,(ushort) patientId[0], 97, 9113, ref Number);
                                    req.Modeling.AddRange(new List<FieldsUMKB>() { Emp, EmpInClinic, PatInEmp });
                                    if (Cr.creatorsName != null)
                                    {
                                        req.Modeling.Add(Emp.CrChildName(Cr.creatorsName, "name", "ru"));
                                    }

                                    var red = await umkbAsync.Modeling(req);
                                    if (Cr.creator == null && Cr.creatorsCode != null)
                                    {
                                        Cr.creator = red.Result.Logs.Find(x => x.Lib == 120).Id.ToString();
                                    }
                                    if (Cr.clinic == null)
                                    {
                                        Cr.clinic = red.Result.Logs.Find(x => x.Lib == 121).Id.ToString();
                                    }
                                    return new FavouritesResult<MIS>() { Alert = red.Alert, Result = Cr };
                                }
                                // The code-500 "Make doctor" answers here and below cover three
                                // cases: an existing patient with no creatorsCode, an unparsable
                                // patient id, and a missing or unparsable clinic.
                                return new FavouritesResult<MIS>() { Alert = new Alert() { Code = "500", Message = "Make doctor" }, Result = Cr };
                            }
                            return new FavouritesResult<MIS>() { Alert = new Alert() { Code = "500", Message = "Make doctor" }, Result = Cr };
                        }
                    }
                    return new FavouritesResult<MIS>() { Alert = new Alert() { Code = "500", Message = "Make doctor" }, Result = Cr };
                }
                // Both ids must parse. Cr.clinic and Cr.creator are then replaced by their id
                // halves before the patient is linked to both.
                if (Cr.clinic != null && GetLibId(Cr.clinic, out var cliId1) &&
                            Cr.creator != null && GetLibId(Cr.creator, out var creatorId1))
                {
                    //Есть клиника
                    //Есть врач 
                    Cr.clinic = cliId1[1].ToString();
                    Cr.creator = creatorId1[1].ToString();
                    FieldsUMKB Pat = new FieldsUMKB()
                    {
                        Lib = 119,
                        Level = "3001",
                        Code = Cr.code
                    };

                    var PatInClinic = Pat.BelAddInverse(cliId1[1], null, (ushort)cliId1[0], 97, 9113, ref Number);
                    var PatInEmp = Pat.BelAddInverse(creatorId1[1], null, (ushort)creatorId1[0], 97, 9113, ref Number);
                    req.Modeling.AddRange(new List<FieldsUMKB>() { Pat, PatInEmp, PatInClinic });
                    if (Cr.name != null)
                    {
                        req.Modeling.Add(Pat.CrChildName(Cr.name, "name", "ru"));
                    }

                    var red = await umkbAsync.Modeling(req);
                    Cr.PatientId = red.Result.Logs.Find(x => x.Lib == 119).Id.ToString();
                    if (Cr.creator == null && Cr.creatorsCode != null)
                    {
                        Cr.creator = red.Result.Logs.Find(x => x.Lib == 120).Id.ToString();
                    }
                    if (Cr.clinic == null)
                    {
                        Cr.clinic = red.Result.Logs.Find(x => x.Lib == 121).Id.ToString();
                    }

                    return new FavouritesResult<MIS>() { Alert = red.Alert, Result = Cr };
                }

                // Reached when creator is set but clinic or creator is missing or does not parse.
                return new FavouritesResult<MIS>() { Alert = new Alert() { Code = "400", Message = "invalid data" }, Result = Cr };
            }
            else
            {
                // userid was null or did not parse as a ulong.
                return new FavouritesResult<MIS>() { Alert = new Alert() { Code = "400", Message = "invalid USERID" }, Result = Cr };
            }
        }


        #region Public operations
        /// <summary>
        /// Операция создания пациента для патрона.
        /// </summary>
        public async Task<IResult<Patient>> CreatePatient(Patient patient, ulong UserId,
        ulong DoctorId = 0, string DoctorName = null, ulong ClinicId = 0)
        {
            // Reorders the arguments for the private overload. ClinicId becomes a nullable value,
            // and 0 still means no clinic.
            return await CreatePatient(patient, UserId, DoctorId, ClinicId, DoctorName);
        }

        /// <summary>
        /// Обновить данные пациента
        /// </summary>
        public async Task<IResult<Patient>> UpdatePatient(Patient entity, ulong UserId)
        {
            // Only the id half of the user id, cast to int, is passed on as the request's User.
            var id = IdConverter.ParseUlongId(UserId);
            return await RenamePatient(entity, (int)id.id, true);
        }

        /// <summary>
        /// Обновить данные доктора
        /// </summary>
        public async Task<IResult<Doctor>> UpdateDoctor(Doctor entity, ulong UserId)
        {
            var id = IdConverter.ParseUlongId(UserId);
            // As in UpdatePatient, only the id half, cast to int, reaches EditDoc, so its
            // null-user fallback of 0 is not used on this path.
            return await EditDoc(entity, (int)id.id);
        }
        #endregion Public operations
    }
}
