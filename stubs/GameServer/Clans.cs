// Game-server stand-in: clans in memory (create, info, edit, members, invites, leave, dissolve) and their ratings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace GameServer
{
    public static partial class Op
    {
        public const int RequestClan = 0x0501;
        public const int ClanInfo = 0x0502;
        public const int RequestRemoveClanMember = 0x0503;
        public const int DismissedFromClan = 0x0504;
        public const int RequestDissolveClan = 0x0505;
        public const int CancelClanDissolve = 0x0506;
        public const int RequestCreateClan = 0x0507;
        public const int ClanCreateResult = 0x0508;
        public const int RequestClanInvite = 0x0509;
        public const int RequestClanInviteAnswer = 0x050A;
        public const int RequestLeaveClan = 0x050B;
        public const int RequestEditClan = 0x050C;
        public const int RequestClanRatings = 0x0601;
        public const int ClanRatings = 0x0602;
    }

    public enum ClanRatingsType
    {
        WEEKLY = 0,
        MONTHLY = 1,
        TOTAL = 2
    }

    // Permission bits in MyPlayerInfo/ClanCreateResult/ClanInfo; the client itself decides by leaderId only.
    [Flags]
    public enum ClanPerm
    {
        None = 0,
        Invite = 1,
        Kick = 2,
        Edit = 4,
        Dissolve = 8,
        Leader = Invite | Kick | Edit | Dissolve
    }

    public class Clan
    {
        public const int MembersLimit = 30;
        public const int DissolveDelaySeconds = 24 * 3600;

        public int Id;
        public int LeaderId;
        public string Tag;
        public string Name;
        public string Description = "";
        public long Created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Unix seconds when the clan goes; 0 = not dissolving.
        public long DissolveAt;
        public readonly List<int> Members = new List<int>();
        // Each member's exp at the start of the current week/month (or when they joined), for the period ratings.
        public readonly Dictionary<int, long> WeekBase = new Dictionary<int, long>();
        public readonly Dictionary<int, long> MonthBase = new Dictionary<int, long>();
        public int WeekKey;
        public int MonthKey;
    }

    public class ClanInvite
    {
        public int TargetId;
        public int ClanId;
        public int InviterId;
        public DateTime LastNotice;
    }

    public partial class World
    {
        private const int ChatNoticeRepeatSeconds = 10;
        private const int MaxRatingRows = 100;

        public readonly Dictionary<int, Clan> Clans = new Dictionary<int, Clan>();
        private readonly List<ClanInvite> _clanInvites = new List<ClanInvite>();
        private int _nextClanId = 1;
        private Timer _dissolveTimer;

        public Clan ClanOf(Account a)
        {
            return a.ClanId > 0 && Clans.TryGetValue(a.ClanId, out var clan) ? clan : null;
        }

        public string ClanTagOf(Account a)
        {
            return ClanOf(a)?.Tag ?? "";
        }

        // 0 ok, 1 tag busy, 2 bad tag, 3 bad name, 10 already in a clan.
        public int CreateClan(Account leader, string name, string tag, string description, out Clan clan)
        {
            clan = null;
            name = (name ?? "").Trim();
            tag = (tag ?? "").Trim();
            if (ClanOf(leader) != null)
                return 10;
            if (tag.Length < 2 || tag.Length > 5 || !tag.All(char.IsLetterOrDigit))
                return 2;
            if (Clans.Values.Any(c => string.Equals(c.Tag, tag, StringComparison.OrdinalIgnoreCase)))
                return 1;
            if (name.Length < 3 || name.Length > 24)
                return 3;
            clan = new Clan { Id = _nextClanId++, LeaderId = leader.Id, Tag = tag, Name = name, Description = CleanDescription(description) };
            Clans.Add(clan.Id, clan);
            AddMember(clan, leader, ClanPerm.Leader);
            _clanInvites.RemoveAll(i => i.TargetId == leader.Id);
            Console.WriteLine("GameServer: clan " + clan.Id + " [" + tag + "] " + name + " created by " + leader.Id);
            return 0;
        }

        private static string CleanDescription(string text)
        {
            text = (text ?? "").Trim();
            return text.Length > 256 ? text.Substring(0, 256) : text;
        }

        private void AddMember(Clan clan, Account a, ClanPerm perms)
        {
            UpdatePeriods(clan);
            clan.Members.Add(a.Id);
            clan.WeekBase[a.Id] = a.Exp;
            clan.MonthBase[a.Id] = a.Exp;
            a.ClanId = clan.Id;
            a.ClanPerms = (int) perms;
            if (a.Online != null)
                a.Online.ClanTag = clan.Tag;
        }

        // Takes the account out of its clan and tells it (DismissedFromClan, then MyPlayerInfo).
        private void Dismiss(Clan clan, Account a)
        {
            clan.Members.Remove(a.Id);
            clan.WeekBase.Remove(a.Id);
            clan.MonthBase.Remove(a.Id);
            a.ClanId = 0;
            a.ClanPerms = 0;
            if (a.Online != null)
            {
                a.Online.ClanTag = "";
                a.Online.Send(Packets.DismissedFromClan());
                a.Online.Send(Packets.MyPlayerInfo(a));
            }
        }

        private void DissolveNow(Clan clan)
        {
            foreach (var id in clan.Members.ToList())
            {
                var member = FindAccount(id);
                if (member != null)
                    Dismiss(clan, member);
            }
            Clans.Remove(clan.Id);
            _clanInvites.RemoveAll(i => i.ClanId == clan.Id);
            Console.WriteLine("GameServer: clan " + clan.Id + " [" + clan.Tag + "] dissolved");
        }

        // Dissolves the clans whose time has come; callers hold Sync.
        public void ExpireClans()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var clan in Clans.Values.Where(c => c.DissolveAt > 0 && c.DissolveAt <= now).ToList())
                DissolveNow(clan);
        }

        public void SendClanInfo(Account viewer, int clanId)
        {
            viewer.Online?.Send(Packets.ClanInfo(this, clanId, viewer));
        }

        public void BroadcastClanInfo(Clan clan)
        {
            foreach (var id in clan.Members)
            {
                var member = FindAccount(id);
                if (member != null)
                    SendClanInfo(member, clan.Id);
            }
        }

        private static bool Can(Account a, ClanPerm perm)
        {
            return ((ClanPerm) a.ClanPerms & perm) == perm;
        }

        public void EditClan(Account a, int field, string text)
        {
            var clan = ClanOf(a);
            if (clan == null || field != 1 || !Can(a, ClanPerm.Edit))
                return;
            clan.Description = CleanDescription(text);
            BroadcastClanInfo(clan);
        }

        public void RemoveClanMember(Account a, int memberId)
        {
            var clan = ClanOf(a);
            var member = FindAccount(memberId);
            if (clan == null || member == null || member == a || member.ClanId != clan.Id || memberId == clan.LeaderId || !Can(a, ClanPerm.Kick))
            {
                if (clan != null)
                    SendClanInfo(a, clan.Id);
                return;
            }
            Dismiss(clan, member);
            BroadcastClanInfo(clan);
        }

        public void SetClanDissolve(Account a, bool dissolve)
        {
            var clan = ClanOf(a);
            if (clan == null || !Can(a, ClanPerm.Dissolve))
                return;
            clan.DissolveAt = dissolve ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Clan.DissolveDelaySeconds : 0;
            if (dissolve && _dissolveTimer == null)
                _dissolveTimer = new Timer(_ => { lock (Sync) ExpireClans(); }, null, 15000, 15000);
            BroadcastClanInfo(clan);
        }

        // A leader who leaves hands the clan to the member with most exp; the last one out dissolves it.
        public void LeaveClan(Account a)
        {
            var clan = ClanOf(a);
            if (clan == null)
                return;
            if (clan.Members.Count <= 1)
            {
                DissolveNow(clan);
                return;
            }
            Dismiss(clan, a);
            if (clan.LeaderId == a.Id)
            {
                var heir = clan.Members.Select(FindAccount).Where(m => m != null).OrderByDescending(m => m.Exp).First();
                clan.LeaderId = heir.Id;
                heir.ClanPerms = (int) ClanPerm.Leader;
                heir.Online?.Send(Packets.MyPlayerInfo(heir));
            }
            BroadcastClanInfo(clan);
        }

        // Records the invite and shows it in the target's chat (once per few seconds: the client sends it over the chat and as a packet).
        public void InviteToClan(Account inviter, int targetId)
        {
            var clan = ClanOf(inviter);
            var target = FindAccount(targetId);
            if (clan == null || target == null || target == inviter || !Can(inviter, ClanPerm.Invite)
                || target.ClanId > 0 || clan.Members.Count >= Clan.MembersLimit)
                return;
            var invite = _clanInvites.FirstOrDefault(i => i.TargetId == targetId && i.ClanId == clan.Id);
            if (invite == null)
            {
                invite = new ClanInvite { TargetId = targetId, ClanId = clan.Id };
                _clanInvites.Add(invite);
            }
            invite.InviterId = inviter.Id;
            if ((DateTime.UtcNow - invite.LastNotice).TotalSeconds < ChatNoticeRepeatSeconds)
                return;
            var reached = SendChatAction(targetId, ChatAction("requestClanInvite", inviter, clan));
            if (reached)
                invite.LastNotice = DateTime.UtcNow;
            Console.WriteLine("GameServer: clan invite from " + inviter.Id + " to " + targetId + (reached ? " shown in chat" : " kept (target's chat closed)"));
        }

        public ClanInvite FindClanInvite(int targetId, int clanId)
        {
            return _clanInvites.FirstOrDefault(i => i.TargetId == targetId && i.ClanId == clanId);
        }

        public void AnswerClanInvite(Account a, int clanId, bool accept)
        {
            var invite = FindClanInvite(a.Id, clanId);
            if (invite == null)
                return;
            _clanInvites.Remove(invite);
            NoteAnswer("clan", a.Id, clanId, invite.InviterId);
            if (!accept || a.ClanId > 0 || !Clans.TryGetValue(clanId, out var clan) || clan.Members.Count >= Clan.MembersLimit)
                return;
            _clanInvites.RemoveAll(i => i.TargetId == a.Id);
            AddMember(clan, a, ClanPerm.None);
            a.Online?.Send(Packets.MyPlayerInfo(a));
            BroadcastClanInfo(clan);
            Console.WriteLine("GameServer: " + a.Id + " joined clan " + clan.Id);
        }

        private static int WeekKey(DateTime t)
        {
            return t.Year * 100 + ISOWeek.GetWeekOfYear(t);
        }

        // Rebases the period ratings when a new week or month has begun.
        private void UpdatePeriods(Clan clan)
        {
            var now = DateTime.UtcNow;
            var week = WeekKey(now);
            var month = now.Year * 100 + now.Month;
            if (clan.WeekKey != week)
            {
                clan.WeekKey = week;
                foreach (var id in clan.Members)
                    clan.WeekBase[id] = FindAccount(id)?.Exp ?? 0;
            }
            if (clan.MonthKey != month)
            {
                clan.MonthKey = month;
                foreach (var id in clan.Members)
                    clan.MonthBase[id] = FindAccount(id)?.Exp ?? 0;
            }
        }

        private long Gained(Clan clan, int memberId, Dictionary<int, long> bases)
        {
            var exp = FindAccount(memberId)?.Exp ?? 0;
            return Math.Max(0, exp - (bases.TryGetValue(memberId, out var b) ? b : exp));
        }

        public long ClanScore(Clan clan, ClanRatingsType type)
        {
            UpdatePeriods(clan);
            switch (type)
            {
                case ClanRatingsType.WEEKLY:
                    return clan.Members.Sum(id => Gained(clan, id, clan.WeekBase));
                case ClanRatingsType.MONTHLY:
                    return clan.Members.Sum(id => Gained(clan, id, clan.MonthBase));
                default:
                    return clan.Members.Sum(id => FindAccount(id)?.Exp ?? 0);
            }
        }

        public List<Clan> RankClans(ClanRatingsType type)
        {
            return Clans.Values.OrderByDescending(c => ClanScore(c, type)).ThenBy(c => c.Id).ToList();
        }

        public int WeeklyContribution(Clan clan, int memberId)
        {
            UpdatePeriods(clan);
            return (int) Math.Min(int.MaxValue, Gained(clan, memberId, clan.WeekBase));
        }

        public byte[] ClanRatingsFrame(ClanRatingsType type)
        {
            var ranked = RankClans(type).Take(MaxRatingRows).ToList();
            var w = new WireWriter(Op.ClanRatings).C((int) type).C(ranked.Count);
            foreach (var clan in ranked)
                w.D(clan.Id).U(clan.Tag).U(clan.Name).D(clan.Members.Count).Q(ClanScore(clan, type));
            return w.ToFrame();
        }
    }

    public static partial class Packets
    {
        public static byte[] ClanCreateResult(int error, int clanId, int perms)
        {
            return new WireWriter(Op.ClanCreateResult).C(error).D(clanId).D(perms).ToFrame();
        }

        public static byte[] DismissedFromClan()
        {
            return new WireWriter(Op.DismissedFromClan).ToFrame();
        }

        // A member's tag is the viewer's friend tag for them.
        public static byte[] ClanInfo(World world, int clanId, Account viewer)
        {
            var w = new WireWriter(Op.ClanInfo).D(clanId);
            if (!world.Clans.TryGetValue(clanId, out var clan))
                return w.C(0).ToFrame();
            var total = world.ClanScore(clan, ClanRatingsType.TOTAL);
            var place = world.RankClans(ClanRatingsType.TOTAL).IndexOf(clan) + 1;
            w.C(1).D(clan.LeaderId).U(clan.Tag).U(clan.Name).U(clan.Description);
            w.C((int) Math.Min(100, 1 + total / 10000)).D(place).D(0).D(0).D(0);
            // Power in thousandths of exp: the clan page shows power / 1000 in K, so a clan of 24965 exp reads "24.96K".
            w.Q(total * 1000).Q(world.ClanScore(clan, ClanRatingsType.WEEKLY)).Q(world.ClanScore(clan, ClanRatingsType.MONTHLY)).Q(total);
            w.Q(clan.Created).Q(clan.DissolveAt).C(Clan.MembersLimit);
            var members = clan.Members.Select(world.FindAccount).Where(m => m != null).ToList();
            w.C(members.Count);
            foreach (var m in members)
            {
                var tag = viewer.Friends.TryGetValue(m.Id, out var t) ? t : "";
                w.D(m.Id).U(tag).U(m.Exp.ToString(CultureInfo.InvariantCulture)).U(m.SocialName).H(m.Level);
                WritePresence(w, m);
                w.D(m.ClanPerms).Q(m.Exp).D(world.WeeklyContribution(clan, m.Id));
            }
            return w.ToFrame();
        }
    }

    public partial class GameSession
    {
        private void OnRequestClan(WireReader r)
        {
            var clanId = r.D();
            _world.ExpireClans();
            _world.SendClanInfo(_player.Account, clanId);
        }

        private void OnRequestCreateClan(WireReader r)
        {
            var name = r.U();
            var tag = r.U();
            var description = r.U();
            var me = _player.Account;
            var error = _world.CreateClan(me, name, tag, description, out var clan);
            if (error != 0)
            {
                Send(Packets.ClanCreateResult(error, 0, 0));
                return;
            }
            Send(Packets.ClanCreateResult(0, clan.Id, me.ClanPerms));
            Send(Packets.MyPlayerInfo(me));
            _world.SendClanInfo(me, clan.Id);
        }

        private void OnRequestEditClan(WireReader r)
        {
            var field = r.C();
            _world.EditClan(_player.Account, field, r.U());
        }

        private void OnRequestRemoveClanMember(WireReader r)
        {
            _world.RemoveClanMember(_player.Account, r.D());
        }

        private void OnRequestDissolveClan(WireReader r)
        {
            _world.SetClanDissolve(_player.Account, true);
        }

        private void OnCancelClanDissolve(WireReader r)
        {
            _world.SetClanDissolve(_player.Account, false);
        }

        private void OnRequestLeaveClan(WireReader r)
        {
            _world.LeaveClan(_player.Account);
        }

        private void OnRequestClanInvite(WireReader r)
        {
            _world.InviteToClan(_player.Account, r.D());
        }

        private void OnRequestClanInviteAnswer(WireReader r)
        {
            var clanId = r.D();
            var accept = r.C() == 1;
            _world.AnswerClanInvite(_player.Account, clanId, accept);
        }

        private void OnRequestClanRatings(WireReader r)
        {
            r.D(); // the sender's clan id
            var type = r.C();
            if (type > (int) ClanRatingsType.TOTAL)
                type = (int) ClanRatingsType.TOTAL;
            _world.ExpireClans();
            Send(_world.ClanRatingsFrame((ClanRatingsType) type));
        }
    }
}
