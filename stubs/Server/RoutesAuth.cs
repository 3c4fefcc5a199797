// Stand-in for the app's REST backend: sign-in, registration, verification codes, account changes and subscription (auth/*, entitlements/*).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using RalteLix.Common.Authentication;
using RalteLix.Common.Models.Requests;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Server
{
    internal partial class Api
    {
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _lastCodes = new Dictionary<string, string>();

        private static string Norm(string contact) => (contact ?? "").Replace(" ", "").Trim().ToLowerInvariant();

        private static bool ValidEmail(string e) => !string.IsNullOrWhiteSpace(e) && Regex.IsMatch(e.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static bool ValidTelephone(string t) => !string.IsNullOrWhiteSpace(t) && Regex.IsMatch(t.Replace(" ", ""), @"^\+\d{7,15}$");

        /// <summary>Issues a 5-digit code (the length the code entry asks for) and "sends" it by printing it.</summary>
        private void IssueCode(string purpose, string contact)
        {
            var code = Random.Shared.Next(10000, 100000).ToString();
            _codes[purpose + "|" + Norm(contact)] = code;
            _lastCodes[Norm(contact)] = code;
            Console.WriteLine($"[server] code for {contact}: {code}");
        }

        /// <summary>Checks and uses up a code.</summary>
        private bool TakeCode(string purpose, string contact, string code)
        {
            var key = purpose + "|" + Norm(contact);
            if (code != null && _codes.TryGetValue(key, out var c) && c == code.Trim())
            {
                _codes.Remove(key);
                return true;
            }
            return false;
        }

        public string LastCodeFor(string emailOrTel) => _lastCodes.TryGetValue(Norm(emailOrTel), out var c) ? c : null;

        private SUser UserByEmail(string email) => string.IsNullOrWhiteSpace(email) ? null : _users.FirstOrDefault(u => Norm(u.EmailAddress) == Norm(email));

        private SUser UserByTelephone(string tel) => string.IsNullOrWhiteSpace(tel) ? null : _users.FirstOrDefault(u => Norm(u.TelephoneNumber) == Norm(tel));

        private static AuthenticationResponse Fail(AuthErrorReason reason) => new AuthenticationResponse { Error = reason };

        private AuthenticationResponse Ok(SUser u, bool withToken = false)
        {
            string token = null;
            if (withToken)
            {
                token = Guid.NewGuid().ToString("N");
                _tokens[token] = u.Id;
            }
            return new AuthenticationResponse { Error = AuthErrorReason.None, AuthorisationToken = token, Role = "User", User = UserOut(u, u.Id) };
        }

        /// <summary>The acting user must be the one the request names.</summary>
        private SUser Own(Req r, int userId)
        {
            if (userId != r.Me) throw new ApiError(403, "Not allowed for another user");
            return UserById(userId);
        }

        private AuthErrorReason CheckRegistration(string name, string email, string phone, bool verifyByEmail)
        {
            if (string.IsNullOrWhiteSpace(name)) return AuthErrorReason.InvalidName;
            if ((verifyByEmail || !string.IsNullOrEmpty(email)) && !ValidEmail(email)) return AuthErrorReason.InvalidEmail;
            if (UserByEmail(email) != null) return AuthErrorReason.EmailInUse;
            if ((!verifyByEmail || !string.IsNullOrEmpty(phone)) && !ValidTelephone(phone)) return AuthErrorReason.InvalidTelephone;
            if (UserByTelephone(phone) != null) return AuthErrorReason.TelephoneInUse;
            return AuthErrorReason.None;
        }

        private void MapAuth()
        {
            Map("auth/RegisterStepOne", r =>
            {
                bool byEmail = r.B("verifyByEmail");
                var check = CheckRegistration(r.S("name"), r.S("email"), r.S("phoneNumber"), byEmail);
                if (check != AuthErrorReason.None) return Fail(check);
                IssueCode("register", byEmail ? r.S("email") : r.S("phoneNumber"));
                return Fail(AuthErrorReason.None);
            }, true);

            Map("auth/RegisterStepTwo", r =>
            {
                bool byEmail = r.B("verifyByEmail");
                string name = r.S("name"), email = r.S("email"), phone = r.S("phoneNumber");
                var check = CheckRegistration(name, email, phone, byEmail);
                if (check != AuthErrorReason.None) return Fail(check);
                if (!TakeCode("register", byEmail ? email : phone, r.S("twilioCode"))) return Fail(AuthErrorReason.IncorrectAuthCode);
                var u = new SUser
                {
                    Id = _nextUserId++,
                    FullName = name.Trim(),
                    EmailAddress = string.IsNullOrWhiteSpace(email) ? null : email.Trim(),
                    EmailVerified = byEmail,
                    TelephoneNumber = string.IsNullOrWhiteSpace(phone) ? null : phone.Replace(" ", ""),
                    RegionCode = r.S("regionCode"),
                    JoinedUtc = DateTime.UtcNow,
                    AppPlatform = r.S("appPlatform"),
                    AppVersion = r.S("appVersion"),
                };
                _users.Add(u);
                return Ok(u, true);
            }, true);

            Map("auth/LoginStepOne", r =>
            {
                var phone = r.S("phoneNumber");
                if (!ValidTelephone(phone)) return Fail(AuthErrorReason.InvalidTelephone);
                if (UserByTelephone(phone) == null) return Fail(AuthErrorReason.IncorrectTelephone);
                IssueCode("login", phone);
                return Fail(AuthErrorReason.None);
            }, true);

            Map("auth/LoginStepTwo", r =>
            {
                var phone = r.S("phoneNumber");
                var u = UserByTelephone(phone);
                if (u == null) return Fail(AuthErrorReason.IncorrectTelephone);
                if (!TakeCode("login", phone, r.S("twilioCode"))) return Fail(AuthErrorReason.IncorrectAuthCode);
                u.AppPlatform = r.S("appPlatform");
                u.AppVersion = r.S("appVersion");
                return Ok(u, true);
            }, true);

            Map("auth/LoginByEmail", r =>
            {
                var email = r.S("email");
                if (!ValidEmail(email)) return Fail(AuthErrorReason.InvalidEmail);
                if (UserByEmail(email) == null) return Fail(AuthErrorReason.IncorrectEmail);
                IssueCode("login", email);
                return Fail(AuthErrorReason.None);
            }, true);

            Map("auth/LoginVerificationByEmail", r =>
            {
                var email = r.S("email");
                var u = UserByEmail(email);
                if (u == null) return Fail(AuthErrorReason.IncorrectEmail);
                if (!TakeCode("login", email, r.S("code"))) return Fail(AuthErrorReason.IncorrectAuthCode);
                u.EmailVerified = true;
                u.AppPlatform = r.S("appPlatform");
                u.AppVersion = r.S("appVersion");
                return Ok(u, true);
            }, true);

            Map("auth/User", r => UserOut(UserById(r.I("userId")), r.Me));

            // The client posts back the whole user after every change; only the avatar is taken
            // from it. Club, contact details, home location and premium change through their own
            // endpoints, so a stale copy cannot undo them.
            Map("auth/UpdateUser", r =>
            {
                var body = r.Json<User>();
                var u = Own(r, body.Id);
                u.AvatarId = string.IsNullOrEmpty(body.AvatarId) ? null : body.AvatarId;
                return UserOut(u, r.Me);
            });

            Map("auth/SendVerificationEmail", r =>
            {
                var u = Own(r, r.I("userId"));
                if (!ValidEmail(u.EmailAddress)) return false;
                IssueCode("changeemail|" + u.Id, u.EmailAddress);
                return true;
            });

            Map("auth/ChangeEmail", r =>
            {
                var email = r.S("email");
                if (!ValidEmail(email)) return Fail(AuthErrorReason.InvalidEmail);
                var other = UserByEmail(email);
                if (other != null && other.Id != r.Me) return Fail(AuthErrorReason.EmailInUse);
                IssueCode("changeemail|" + r.Me, email);
                return Ok(UserById(r.Me));
            });

            Map("auth/VerifyChangeEmail", r =>
            {
                var u = Own(r, r.I("userId"));
                var email = r.S("email");
                if (!TakeCode("changeemail|" + u.Id, email, r.S("code"))) return Fail(AuthErrorReason.IncorrectAuthCode);
                var other = UserByEmail(email);
                if (other != null && other.Id != u.Id) return Fail(AuthErrorReason.EmailInUse);
                u.EmailAddress = email.Trim();
                u.EmailVerified = true;
                return Ok(u);
            });

            Map("auth/ChangeTelephone", r =>
            {
                var tel = r.S("telephone");
                if (!ValidTelephone(tel)) return Fail(AuthErrorReason.InvalidTelephone);
                var other = UserByTelephone(tel);
                if (other != null && other.Id != r.Me) return Fail(AuthErrorReason.TelephoneInUse);
                IssueCode("changetel|" + r.Me, tel);
                return Ok(UserById(r.Me));
            });

            Map("auth/VerifyChangeTelephone", r =>
            {
                var u = Own(r, r.I("userId"));
                var tel = r.S("telephone");
                if (!TakeCode("changetel|" + u.Id, tel, r.S("code"))) return Fail(AuthErrorReason.IncorrectAuthCode);
                var other = UserByTelephone(tel);
                if (other != null && other.Id != u.Id) return Fail(AuthErrorReason.TelephoneInUse);
                u.TelephoneNumber = tel.Replace(" ", "");
                if (!string.IsNullOrEmpty(r.S("regionCode"))) u.RegionCode = r.S("regionCode");
                return Ok(u);
            });

            Map("auth/ChangeName", r =>
            {
                var u = Own(r, r.I("userId"));
                var name = r.S("name");
                if (string.IsNullOrWhiteSpace(name)) return Fail(AuthErrorReason.InvalidName);
                u.FullName = name.Trim();
                return Ok(u);
            });

            Map("auth/ChangeDistanceType", r =>
            {
                var u = Own(r, r.I("userId"));
                u.DistanceType = (DistanceTypeEnum)r.I("displayDistanceType");
                return Ok(u);
            });

            Map("auth/ChangeHomeLocation", r =>
            {
                var req = r.Json<ChangeHomeLocationRequest>();
                var u = Own(r, req.UserId);
                u.HomeLocationType = req.HomeLocatoinType;
                if (req.HomeLocatoinType == HomeLocationTypeEnum.Custom)
                {
                    if (req.Location == null) throw new ApiError(400, "A location is required");
                    u.HomeLocation = req.Location;
                }
                else if (req.HomeLocatoinType == HomeLocationTypeEnum.SupportedClub)
                {
                    var g = GroundOrNull(ClubOrNull(u.ClubId)?.GroundId ?? 0);
                    u.HomeLocation = g == null ? null : new MapPoint { Lat = g.Latitude, Long = g.Longitude, Label = g.Name };
                }
                else
                {
                    u.HomeLocation = null;
                }
                return Ok(u);
            });

            Map("auth/JoinClub", r =>
            {
                var u = Own(r, r.I("userId"));
                var club = ClubOrNull(r.I("clubId"));
                if (club == null) return false;
                u.ClubId = club.Id;
                if (r.B("updateLocation", true))
                {
                    var g = GroundOrNull(club.GroundId);
                    u.HomeLocationType = HomeLocationTypeEnum.SupportedClub;
                    u.HomeLocation = g == null ? null : new MapPoint { Lat = g.Latitude, Long = g.Longitude, Label = g.Name };
                }
                AddActivity(ActivityType.Join, u.Id, DateTime.UtcNow, Guid.NewGuid(), club.Id);
                return true;
            });

            Map("auth/LeaveClub", r =>
            {
                var u = Own(r, r.I("userId"));
                u.ClubId = 0;
                if (u.HomeLocationType == HomeLocationTypeEnum.SupportedClub)
                {
                    u.HomeLocationType = HomeLocationTypeEnum.NotSet;
                    u.HomeLocation = null;
                }
                return true;
            });

            Map("auth/DeleteUser", r =>
            {
                var u = Own(r, r.I("userId"));
                var feedback = string.IsNullOrWhiteSpace(r.Body) ? null : JsonConvert.DeserializeObject<string>(r.Body);
                _deleteFeedback.Add(feedback);
                Forget(u.Id);
                return true;
            });

            // Premium comes only from a registered purchase: a year from the purchase date.
            Map("entitlements/RegisterPurchase", r =>
            {
                var receipt = r.Json<PurchaseReceipt>();
                var u = Own(r, receipt.userId == 0 ? r.Me : receipt.userId);
                var bought = receipt.PurchaseDateUtc == default ? DateTime.UtcNow : receipt.PurchaseDateUtc.ToUniversalTime();
                var until = bought.AddYears(1);
                u.PremiumExpiresOnUtc = u.PremiumExpiresOnUtc > until ? u.PremiumExpiresOnUtc : until;
                _receipts.Add(receipt);
                return true;
            });

            Map("entitlements/RemoveSubscription", r =>
            {
                var u = Own(r, r.I("userId"));
                u.PremiumExpiresOnUtc = null;
                return true;
            });
        }

        /// <summary>Removes a user and everything they made; their tokens stop working.</summary>
        private void Forget(int userId)
        {
            _users.RemoveAll(u => u.Id == userId);
            foreach (var t in _tokens.Where(t => t.Value == userId).Select(t => t.Key).ToList()) _tokens.Remove(t);
            _follows.RemoveWhere(f => f.Source == userId || f.Target == userId);
            _visits.RemoveAll(v => v.UserId == userId);
            _matches.RemoveAll(m => m.UserId == userId);
            _photos.RemoveAll(p => p.CreatedById == userId);
            _reviews.RemoveAll(x => x.CreatedById == userId);
            _bookmarks.RemoveAll(b => b.UserId == userId);
            _statuses.RemoveAll(s => s.UserId == userId);
            _likes.RemoveAll(l => l.UserId == userId);
            _comments.RemoveAll(c => c.UserId == userId);
            _notifications.RemoveAll(n => n.OwnerId == userId || n.ActorId == userId);
            foreach (var a in _activities.Where(a => a.UserId == userId).ToList()) RemoveActivity(a.TargetId);
        }
    }
}
