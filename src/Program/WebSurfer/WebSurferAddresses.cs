/*
 * Holds every in-game web address as a string constant, so pages, history and links compare
 * addresses by exact text. Most entries are full addresses that start with AddressPrefix, grouped
 * by site. A few are special values that are not site addresses. AllWebsiteAddresses collects the
 * site pages into one read-only list. The history view strips AddressPrefix to group visited pages
 * by the host part of each address.
 */
using System.Collections.Generic;

namespace Program.WebSurfer
{
    public static class WebSurferAddresses
    {
        public const string StoryTellerAbout = "http://storytellerplus.com/about";
        /// <summary>
        /// Same page as HelpUsFind but without the prefix. It is left out of AllWebsiteAddresses,
        /// so code that checks that list only matches the prefixed form.
        /// </summary>
        public const string HelpUsFindPlain = "helpusfind.com/021299mfs";
        public const string HelpUsFind = "http://helpusfind.com/021299mfs";
        public const string Cmaa = "http://cmaa.com/mainpage";
        
        /// <summary>
        /// A marker value rather than an address: it has no prefix or host, and the history view
        /// filters it out by exact match.
        /// </summary>
        public const string NoInternet = "noInternet";
        /// <summary>
        /// Uses its own scheme instead of AddressPrefix, so prefix stripping would not turn it into
        /// a host. The history view filters it out by exact match instead of listing it.
        /// </summary>
        public const string History = "webSurfer://history";
        
        //FridgeMagnets
        public const string FridgeMagnetsMaxPostPath = "http://fridgemagnets.com/posts/m4x1mus/06-07-96";
        public const string FridgeMagnetsQuizPath = "http://fridgemagnets.com/posts/k4m4r3n4/10-17-96";
        
        //PanopticonJournal
        public const string PanopticonJournalPath = "http://panopticonjournal.com/061497-wa";
        public const string PanopticonJournalSpiralPath = "http://panopticonjournal.com/110696-ca";
        public const string PanopticonJournalEmmettPath = "http://panopticonjournal.com/092197-wa";

        //GameBagels
        public const string GameBagelsWormholePath = "http://gamebagels.com/guides/hazel82/point-system-theory";
        public const string GameBagelsLostInTimePath = "http://gamebagels.com/guides/hazel82/maze-secret-path";
        public const string GameBagelsHazelPath = "http://gamebagels.com/users/hazel82";
        
        //NextSocial Chats
        public const string MaxineChat = "http://nextsocial.com/chats/id/m4xl0v3l4c3";
        
        //ChainMailer Inbox
        public const string ChainMailerAdminInbox = "http://chainmailer.com/esounder/inbox";
        public const string ChainMailerHalibutInbox = "http://chainmailer.com/h4libut/inbox";
        public const string ChainMailerMaxInbox = "http://chainmailer.com/m4x1mus/inbox/page2";
        
        /// <summary>
        /// These three share one inbox and differ only in the trailing message number. Each one is
        /// its own entry in the history and in AllWebsiteAddresses.
        /// </summary>
        public const string ChainMailerAdminChr92 = "http://chainmailer.com/esounder/inbox/message/254";
        public const string ChainMailerAdminChr91 = "http://chainmailer.com/esounder/inbox/message/252";
        public const string ChainMailerAdminStp24 = "http://chainmailer.com/esounder/inbox/message/253";
        
        //TheFiddler
        public const string TheFiddler = "http://thefiddler.com";
        
        //QuestChart
        public const string QuestchartHalibut1 = "http://questchart.com/directions/home-leilashouse";
        public const string QuestchartHalibut2 = "http://questchart.com/directions/compoundroute-home-cmaa";
        
        public const string QuestchartMax1 = "http://questchart.com/directions/home-renodt";
        public const string QuestchartMax2 = "http://questchart.com/directions/home-divisionterrace";
        
        //DweebNation
        public const string DweebNationMain = "http://dweebnation.com/youranswers";
        public const string DweebNationNrQuestion = "http://dweebnation.com/question/how-to-get-location-from-nextrooms-account";
        public const string DweebNationChrQuestion = "http://dweebnation.com/question/restoring-a-corrupted-chronolog-file";
        
        //NextRooms
        public const string NextRoomsManualQuickGuide = "http://nextrooms.com/online-manual/quick-guide";
        public const string NextRoomsManualControls = "http://nextrooms.com/online-manual/controls";
        public const string NextRoomsManualMenuBar = "http://nextrooms.com/online-manual/menu-bar";
        public const string NextRoomsManualOfflineMode = "http://nextrooms.com/online-manual/offline-mode";
        public const string NextRoomsManualAddingRoomies = "http://nextrooms.com/online-manual/adding-roomies";

        /// <summary>
        /// Removed with string Replace when extracting a host. Replace removes every occurrence,
        /// not just the leading one, so it works only because no address repeats this text later
        /// on.
        /// </summary>
        public const string AddressPrefix = "http://";

        /// <summary>
        /// Lists each constant in this class that starts with AddressPrefix, 31 entries in
        /// declaration order. HelpUsFindPlain, NoInternet, History and AddressPrefix itself are not
        /// included.
        /// </summary>
        public static readonly IReadOnlyList<string> AllWebsiteAddresses = new[]
        {
            StoryTellerAbout,
            HelpUsFind,
            Cmaa,
            
            FridgeMagnetsMaxPostPath,
            FridgeMagnetsQuizPath,
            
            PanopticonJournalPath,
            PanopticonJournalSpiralPath,
            PanopticonJournalEmmettPath,
            
            GameBagelsWormholePath,
            GameBagelsLostInTimePath,
            GameBagelsHazelPath,
            
            MaxineChat,
            
            ChainMailerAdminInbox,
            ChainMailerHalibutInbox,
            ChainMailerMaxInbox,
            
            ChainMailerAdminChr92,
            ChainMailerAdminChr91,
            ChainMailerAdminStp24,
            
            TheFiddler,
            
            QuestchartHalibut1,
            QuestchartHalibut2,
            
            QuestchartMax1,
            QuestchartMax2,
            
            DweebNationMain,
            DweebNationNrQuestion,
            DweebNationChrQuestion,
            
            NextRoomsManualQuickGuide,
            NextRoomsManualControls,
            NextRoomsManualMenuBar,
            NextRoomsManualOfflineMode,
            NextRoomsManualAddingRoomies
        };
    }
}
