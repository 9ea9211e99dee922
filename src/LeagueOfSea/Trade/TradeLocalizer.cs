/*
 * Turns text keys into display strings for the game's supported languages, using two static tables
 * built once when the class is first used. The main table maps each key to an eight-item array
 * whose positions line up with LanguageCodes and LanguageDisplayNames, so adding a language means
 * extending all three in the same order. Get reads the active language code. GetForLanguage turns
 * that code into an array position through GetLanguageIndex, picks the template and fills any
 * {0}-style placeholders. GetItemName adds the item. prefix before that path.
 * GetUnityTableFallback is a separate path over a flat Albanian-only map and returns null, not the
 * key, when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace LeagueOfSea.Trade
{
    /// <summary>
    /// Lokal ticaret yerelleştirme. Sadece dil kodu string'iyle çalışır.
    /// Eksik anahtar durumunda anahtarın kendisi döndürülür.
    /// </summary>
    public static class TradeLocalizer
    {
        /// <summary>
        /// Desteklenen dil kodları; sıra, çeviri dizilerindeki sırayla aynıdır.
        /// </summary>
        public static readonly string[] LanguageCodes = { "tr", "en", "de", "fr", "pl", "pt-BR", "it", "sq-AL" };

        /// <summary>
        /// Dil seçici menüsünde gösterilen yerel dil isimleri.
        /// </summary>
        public static readonly string[] LanguageDisplayNames = { "Türkçe", "English", "Deutsch", "Français", "Polski", "Português", "Italiano", "Shqip" };

        // Anahtar -> [tr, en, de, fr, pl, pt-BR, it, sq-AL] (sira sabit)
        private static readonly Dictionary<string, string[]> Translations = new Dictionary<string, string[]>(System.StringComparer.OrdinalIgnoreCase)
        {
            // ------------ Game item / cannon display names -------------
            { "item.Gold",              new[] { "Altın", "Gold", "Gold", "Or", "Złoto", "Ouro", "Oro", "Ar" } },
            { "item.Pearl",             new[] { "İnci", "Pearl", "Perle", "Perle", "Perła", "Pérola", "Perla", "Perlë" } },
            { "item.Gunpowder",         new[] { "Barut", "Gunpowder", "Schießpulver", "Poudre à canon", "Proch", "Pólvora", "Polvere da sparo", "Barut" } },
            { "item.Armor",             new[] { "Zırh", "Armor", "Panzerung", "Armure", "Pancerz", "Armadura", "Corazza", "Armaturë" } },
            { "item.SpeedStone",        new[] { "Hız Taşı", "Speed Stone", "Tempo-Stein", "Pierre de vitesse", "Kamień Prędkości", "Pedra de Velocidade", "Pietra Velocità", "Guri i Shpejtësisë" } },
            { "item.Rocket",            new[] { "Roket", "Rocket", "Rakete", "Roquette", "Rakieta", "Foguete", "Razzo", "Raketë" } },
            { "item.PirateTicket",      new[] { "Korsan Bileti", "Pirate Ticket", "Piratenticket", "Billet Pirate", "Bilet Pirata", "Bilhete Pirata", "Biglietto Pirata", "Biletë Pirate" } },
            { "item.RaidMapTicket",     new[] { "Baskın Haritası Bileti", "Raid Map Ticket", "Überfall-Ticket", "Billet de Raid", "Bilet Najazdu", "Bilhete de Incursão", "Biglietto Incursione", "Biletë Sulmi" } },
            { "item.TradeItem",         new[] { "Ticaret Bileti", "Trade Ticket", "Handelsticket", "Billet d'échange", "Bilet Handlu", "Bilhete de Troca", "Biglietto Scambio", "Biletë Tregtie" } },
            { "item.Hollowball",        new[] { "Gülle", "Hollowball", "Hohlkugel", "Boulet creux", "Pusta kula", "Bala oca", "Palla cava", "Gjyle e Zbrazët" } },
            { "item.Eliteball",         new[] { "Elit Gülle", "Eliteball", "Elitekugel", "Boulet d'élite", "Elitarna kula", "Bala de elite", "Palla d'élite", "Gjyle Elite" } },
            { "item.Fireworkball",      new[] { "Havai Fişek Güllesi", "Firework Ball", "Feuerwerkskugel", "Boulet feu d'artifice", "Kula fajerwerkowa", "Bala de fogos", "Palla pirotecnica", "Gjyle Fishekzjarri" } },
            { "item.Healball",          new[] { "Şifa Güllesi", "Heal Ball", "Heilkugel", "Boulet de soin", "Kula lecząca", "Bala curativa", "Palla curativa", "Gjyle Shëruese" } },
            { "item.Snowball",          new[] { "Kar Güllesi", "Snowball", "Schneekugel", "Boule de neige", "Śnieżna kula", "Bola de neve", "Palla di neve", "Gjyle Bore" } },
            { "item.Woodharpoon",       new[] { "Tahta Zıpkın", "Wood Harpoon", "Holzharpune", "Harpon en bois", "Drewniany harpun", "Arpão de madeira", "Arpione di legno", "Fuzhnjë Druri" } },
            { "item.Eliteharpoon",      new[] { "Elit Zıpkın", "Elite Harpoon", "Eliteharpune", "Harpon d'élite", "Elitarny harpun", "Arpão de elite", "Arpione d'élite", "Fuzhnjë Elite" } },
            { "item.Cannon15I",         new[] { "15 Libre Top", "15 Pounder Cannon", "15-Pfünder Kanone", "Canon 15 livres", "Armata 15-funtowa", "Canhão 15 Libras", "Cannone 15 Libbre", "Top 15 Paund" } },
            { "item.Cannon30I",         new[] { "30 Libre Top", "30 Pounder Cannon", "30-Pfünder Kanone", "Canon 30 livres", "Armata 30-funtowa", "Canhão 30 Libras", "Cannone 30 Libbre", "Top 30 Paund" } },
            { "item.Cannon45I",         new[] { "45 Libre Top", "45 Pounder Cannon", "45-Pfünder Kanone", "Canon 45 livres", "Armata 45-funtowa", "Canhão 45 Libras", "Cannone 45 Libbre", "Top 45 Paund" } },
            { "item.Cannon60I",         new[] { "60 Libre Top", "60 Pounder Cannon", "60-Pfünder Kanone", "Canon 60 livres", "Armata 60-funtowa", "Canhão 60 Libras", "Cannone 60 Libbre", "Top 60 Paund" } },
            { "item.Cannon75I",         new[] { "75 Libre Top", "75 Pounder Cannon", "75-Pfünder Kanone", "Canon 75 livres", "Armata 75-funtowa", "Canhão 75 Libras", "Cannone 75 Libbre", "Top 75 Paund" } },
            { "item.Cannon90I",         new[] { "90 Libre Top", "90 Pounder Cannon", "90-Pfünder Kanone", "Canon 90 livres", "Armata 90-funtowa", "Canhão 90 Libras", "Cannone 90 Libbre", "Top 90 Paund" } },

            // ------------ Login screen ---------------------------------
            { "login.saved_accounts",   new[] { "<color=#E5A93C>KAYITLI HESAPLAR</color>", "<color=#E5A93C>SAVED ACCOUNTS</color>", "<color=#E5A93C>GESPEICHERTE KONTEN</color>", "<color=#E5A93C>COMPTES ENREGISTRÉS</color>", "<color=#E5A93C>ZAPISANE KONTA</color>", "<color=#E5A93C>CONTAS SALVAS</color>", "<color=#E5A93C>ACCOUNT SALVATI</color>", "<color=#E5A93C>LLOGARITË E RUAJTURA</color>" } },
            { "login.empty_accounts",   new[] { "Henüz bu bilgisayarda kayıtlı bir kaptan hesabı bulunmuyor.\n\nGiriş yapıldığında hesabınız buraya eklenecektir.", "No captain account is saved on this computer yet.\n\nYour account will be added here once you log in.", "Auf diesem Computer ist noch kein Kapitänskonto gespeichert.\n\nDein Konto wird hier hinzugefügt, sobald du dich anmeldest.", "Aucun compte de capitaine n'est encore enregistré sur cet ordinateur.\n\nVotre compte sera ajouté ici après la connexion.", "Na tym komputerze nie zapisano jeszcze żadnego konta kapitana.\n\nTwoje konto pojawi się tutaj po zalogowaniu.", "Nenhuma conta de capitão está salva neste computador ainda.\n\nSua conta será adicionada aqui assim que você entrar.", "Nessun account capitano è ancora salvato su questo computer.\n\nIl tuo account verrà aggiunto qui dopo l'accesso.", "Asnjë llogari kapiteni nuk është ruajtur ende në këtë kompjuter.\n\nLlogaria jote do të shtohet këtu sapo të hysh." } },
            { "login.tag",              new[] { "KAPTAN GİRİŞİ", "CAPTAIN LOGIN", "KAPITÄN-ANMELDUNG", "CONNEXION CAPITAINE", "LOGOWANIE KAPITANA", "LOGIN DO CAPITÃO", "ACCESSO CAPITANO", "HYRJA E KAPITENIT" } },
            { "login.welcome",          new[] { "Tekrar hoş geldin.", "Welcome back.", "Willkommen zurück.", "Bon retour.", "Witaj ponownie.", "Bem-vindo de volta.", "Bentornato.", "Mirë se u ktheve." } },
            { "login.subtitle",         new[] { "Gemin ve mürettebatın seni bekliyor.", "Your ship and crew await you.", "Dein Schiff und deine Crew erwarten dich.", "Votre navire et votre équipage vous attendent.", "Twój statek i załoga czekają na ciebie.", "Seu navio e tripulação aguardam por você.", "La tua nave e il tuo equipaggio ti aspettano.", "Anija dhe ekuipazhi yt po të presin." } },
            { "login.username_lbl",     new[] { "KULLANICI ADI", "USERNAME", "BENUTZERNAME", "NOM D'UTILISATEUR", "NAZWA UŻYTKOWNIKA", "USUÁRIO", "NOME UTENTE", "EMRI I PËRDORUESIT" } },
            { "login.username_ph",      new[] { "Kaptan adın", "Your captain name", "Dein Kapitänsname", "Nom du capitaine", "Twoja nazwa kapitana", "Seu nome de capitão", "Il tuo nome da capitano", "Emri yt i kapitenit" } },
            { "login.password_lbl",     new[] { "ŞİFRE", "PASSWORD", "PASSWORT", "MOT DE PASSE", "HASŁO", "SENHA", "PASSWORD", "FJALËKALIMI" } },
            { "login.password_ph",      new[] { "Şifren", "Your password", "Dein Passwort", "Votre mot de passe", "Twoje hasło", "Sua senha", "La tua password", "Fjalëkalimi yt" } },
            { "login.remember",         new[] { "Beni hatırla", "Remember me", "Angemeldet bleiben", "Se souvenir de moi", "Zapamiętaj mnie", "Lembrar de mim", "Ricordami", "Më mbaj mend" } },
            { "login.forgot",           new[] { "Şifreni mi unuttun?", "Forgot password?", "Passwort vergessen?", "Mot de passe oublié ?", "Zapomniałeś hasła?", "Esqueceu a senha?", "Password dimenticata?", "Ke harruar fjalëkalimin?" } },
            { "login.play_btn",         new[] { "<b>YELKEN AÇ</b>", "<b>SET SAIL</b>", "<b>SEGEL SETZEN</b>", "<b>METTRE LES VOILES</b>", "<b>POSTAW ŻAGLE</b>", "<b>ZARPAR</b>", "<b>SALPA</b>", "<b>NGRIT VELAT</b>" } },
            { "login.register_link",    new[] { "<color=#8A9BA8>Denizlerde yeni misin?</color>  <b><color=#E5A93C>Hesap oluştur</color></b>", "<color=#8A9BA8>New to the seas?</color>  <b><color=#E5A93C>Create account</color></b>", "<color=#8A9BA8>Neu auf den Meeren?</color>  <b><color=#E5A93C>Konto erstellen</color></b>", "<color=#8A9BA8>Nouveau sur les mers ?</color>  <b><color=#E5A93C>Créer un compte</color></b>", "<color=#8A9BA8>Nowy na morzach?</color>  <b><color=#E5A93C>Utwórz konto</color></b>", "<color=#8A9BA8>Novo nos mares?</color>  <b><color=#E5A93C>Criar conta</color></b>", "<color=#8A9BA8>Nuovo sui mari?</color>  <b><color=#E5A93C>Crea account</color></b>", "<color=#8A9BA8>I ri nëpër dete?</color>  <b><color=#E5A93C>Krijo llogari</color></b>" } },

            // ------------ Register screen ------------------------------
            { "reg.tag",                new[] { "YENİ KAPTAN KAYDI", "NEW CAPTAIN REGISTRATION", "NEUE KAPITÄN-REGISTRIERUNG", "NOUVELLE INSCRIPTION", "REJESTRACJA KAPITANA", "REGISTRO DE CAPITÃO", "NUOVO CAPITANO", "REGJISTRIM I KAPITENIT TË RI" } },
            { "reg.title",              new[] { "Maceraya Katıl.", "Join the Adventure.", "Abenteuer beginnen.", "Rejoignez l'aventure.", "Dołącz do przygody.", "Junte-se à aventura.", "Unisciti all'avventura.", "Bashkohu me Aventurën." } },
            { "reg.subtitle",           new[] { "Kendi gemini kur ve engin denizlere hükmet.", "Build your ship and rule the open seas.", "Baue dein Schiff und herrsche über die Meere.", "Construisez votre navire et régnez sur les mers.", "Zbuduj statek i zawładnij otwartym morzem.", "Construa seu navio e domine os mares.", "Costruisci la tua nave e domina i mari.", "Ndërto anijen tënde dhe sundo detet e hapura." } },
            { "reg.email_lbl",          new[] { "E-POSTA", "E-MAIL", "E-MAIL", "E-MAIL", "E-MAIL", "E-MAIL", "E-MAIL", "E-MAIL" } },
            { "reg.email_ph",           new[] { "ornek@gmail.com", "example@gmail.com", "beispiel@gmail.com", "exemple@gmail.com", "przyklad@gmail.com", "exemplo@gmail.com", "esempio@gmail.com", "shembull@gmail.com" } },
            { "reg.user_ph",            new[] { "Kaptan adın (3-20 karakter)", "Captain name (3-20 chars)", "Kapitänsname (3-20 Zeichen)", "Nom du capitaine (3-20 car.)", "Nazwa kapitana (3-20 znaków)", "Nome do capitão (3-20 car.)", "Nome capitano (3-20 car.)", "Emri i kapitenit (3-20 karaktere)" } },
            { "reg.pass_ph",            new[] { "Şifren (en az 6 karakter)", "Password (min 6 chars)", "Passwort (min. 6 Zeichen)", "Mot de passe (min 6 car.)", "Hasło (min. 6 znaków)", "Senha (mín. 6 car.)", "Password (min 6 car.)", "Fjalëkalimi (min. 6 karaktere)" } },
            { "reg.submit_btn",         new[] { "<b>KAYIT OL VE BAŞLA</b>", "<b>REGISTER AND PLAY</b>", "<b>REGISTRIEREN & SPIELEN</b>", "<b>S'INSCRIRE ET JOUER</b>", "<b>ZAREJESTRUJ I GRAJ</b>", "<b>REGISTRAR E JOGAR</b>", "<b>REGISTRATI E GIOCA</b>", "<b>REGJISTROHU DHE LUAJ</b>" } },
            { "reg.back_link",          new[] { "<color=#8A9BA8>Zaten bir hesabın var mı?</color>  <b><color=#E5A93C>Giriş yap</color></b>", "<color=#8A9BA8>Already have an account?</color>  <b><color=#E5A93C>Log in</color></b>", "<color=#8A9BA8>Du hast schon ein Konto?</color>  <b><color=#E5A93C>Anmelden</color></b>", "<color=#8A9BA8>Déjà un compte ?</color>  <b><color=#E5A93C>Se connecter</color></b>", "<color=#8A9BA8>Masz już konto?</color>  <b><color=#E5A93C>Zaloguj się</color></b>", "<color=#8A9BA8>Já tem uma conta?</color>  <b><color=#E5A93C>Entrar</color></b>", "<color=#8A9BA8>Hai già un account?</color>  <b><color=#E5A93C>Accedi</color></b>", "<color=#8A9BA8>Ke tashmë një llogari?</color>  <b><color=#E5A93C>Hyr</color></b>" } },

            // ------------ Auth status / errors -------------------------
            { "auth.login_failed",      new[] { "Giriş başarısız.", "Login failed.", "Anmeldung fehlgeschlagen.", "Échec de la connexion.", "Logowanie nie powiodło się.", "Falha no login.", "Accesso fallito.", "Hyrja dështoi." } },
            { "auth.login_error",       new[] { "Giriş hatası: {0}", "Login error: {0}", "Anmeldefehler: {0}", "Erreur de connexion : {0}", "Błąd logowania: {0}", "Erro de login: {0}", "Errore di accesso: {0}", "Gabim në hyrje: {0}" } },
            { "auth.fill_all",          new[] { "Lütfen tüm alanları doldurunuz!", "Please fill in all fields!", "Bitte fülle alle Felder aus!", "Veuillez remplir tous les champs !", "Proszę wypełnić wszystkie pola!", "Por favor, preencha todos os campos!", "Compila tutti i campi!", "Ju lutem plotësoni të gjitha fushat!" } },
            { "auth.invalid_email",     new[] { "Geçersiz e-posta formatı!", "Invalid email format!", "Ungültiges E-Mail-Format!", "Format d'e-mail invalide !", "Nieprawidłowy format e-mail!", "Formato de e-mail inválido!", "Formato e-mail non valido!", "Format i pavlefshëm i e-mail-it!" } },
            { "auth.user_len",          new[] { "Kullanıcı adı 3 ile 20 karakter arasında olmalıdır!", "Username must be 3-20 characters!", "Benutzername muss 3-20 Zeichen lang sein!", "Le nom d'utilisateur doit contenir 3 à 20 caractères !", "Nazwa użytkownika musi mieć 3-20 znaków!", "O usuário deve ter entre 3 e 20 caracteres!", "Il nome utente deve avere 3-20 caratteri!", "Emri i përdoruesit duhet të jetë 3-20 karaktere!" } },
            { "auth.pass_len",          new[] { "Şifre 6 ile 20 karakter arasında olmalıdır!", "Password must be 6-20 characters!", "Passwort muss 6-20 Zeichen lang sein!", "Le mot de passe doit contenir 6 à 20 caractères !", "Hasło musi mieć 6-20 znaków!", "A senha deve ter entre 6 e 20 caracteres!", "La password deve avere 6-20 caratteri!", "Fjalëkalimi duhet të jetë 6-20 karaktere!" } },
            { "auth.user_chars",        new[] { "Kullanıcı adı geçersiz karakterler (, + :) içeremez!", "Username cannot contain (, + :)!", "Benutzername darf keine (, + :) enthalten!", "Le nom ne peut pas contenir (, + :) !", "Nazwa nie może zawierać (, + :)!", "O usuário não pode conter (, + :)!", "Il nome utente non può contenere (, + :)!", "Emri nuk mund të përmbajë (, + :)!" } },
            { "auth.reg_success",       new[] { "<color=#ACE59E>Kayıt başarılı! Şimdi giriş yapabilirsiniz.</color>", "<color=#ACE59E>Registration successful! You can now log in.</color>", "<color=#ACE59E>Registrierung erfolgreich! Du kannst dich jetzt anmelden.</color>", "<color=#ACE59E>Inscription réussie ! Vous pouvez maintenant vous connecter.</color>", "<color=#ACE59E>Rejestracja udana! Możesz się teraz zalogować.</color>", "<color=#ACE59E>Registro realizado! Você já pode entrar.</color>", "<color=#ACE59E>Registrazione riuscita! Ora puoi accedere.</color>", "<color=#ACE59E>Regjistrimi u krye me sukses! Tani mund të hysh.</color>" } },
            { "auth.reg_failed",        new[] { "Kayıt başarısız!", "Registration failed!", "Registrierung fehlgeschlagen!", "Échec de l'inscription !", "Rejestracja nie powiodła się!", "Falha no registro!", "Registrazione fallita!", "Regjistrimi dështoi!" } },
            { "auth.reg_error",         new[] { "Kayıt hatası: {0}", "Registration error: {0}", "Registrierungsfehler: {0}", "Erreur d'inscription : {0}", "Błąd rejestracji: {0}", "Erro de registro: {0}", "Errore di registrazione: {0}", "Gabim në regjistrim: {0}" } },

            // ------------ In-game (Bilgi paneli / chat sekme basliklari)
            { "chat.global",            new[] { "Genel", "Global", "Global", "Général", "Globalny", "Global", "Globale", "Global" } },
            { "chat.fleet",             new[] { "Filo", "Fleet", "Flotte", "Flotte", "Flota", "Frota", "Flotta", "Flota" } },

            // ------------ Settings: GORSEL EFEKTLER / OTOMATIK RED
            { "settings.vfx",           new[] { "GÖRSEL EFEKTLER", "VISUAL EFFECTS", "VISUELLE EFFEKTE", "EFFETS VISUELS", "EFEKTY WIZUALNE", "EFEITOS VISUAIS", "EFFETTI VISIVI", "EFEKTET VIZUALE" } },
            { "settings.auto_decline_trade", new[] { "TİCARETİ OTOMATİK REDDET", "AUTO DECLINE TRADE", "HANDEL AUTO ABLEHNEN", "REFUSER ÉCHANGE AUTO", "AUTO ODRZUĆ HANDEL", "RECUSAR TROCA AUTO", "RIFIUTA SCAMBI AUTO", "REFUZO TREGTINË AUTO" } },

            // ------------ Settings: DIL / MOBIL ARAYUZ / HUD OLCEGI
            { "settings.language",      new[] { "OYUN DİLİ", "LANGUAGE", "SPRACHE", "LANGUE", "JĘZYK GRY", "IDIOMA", "LINGUA", "GJUHA E LOJËS" } },
            { "settings.mobile_ui",     new[] { "MOBİL ARAYÜZ", "MOBILE UI", "MOBILE-UI", "INTERFACE MOBILE", "INTERFEJS MOBILNY", "UI MOBILE", "UI MOBILE", "NDËRFAQJA MOBILE" } },
            { "settings.hud_scale",     new[] { "ARAYÜZ BOYUTU", "HUD SCALE", "HUD-GRÖSSE", "TAILLE HUD", "SKALA HUD", "ESCALA HUD", "SCALA HUD", "PËRMASA HUD" } },
            { "settings.reset_layout",  new[] { "Düzeni Sıfırla", "Reset Layout", "Layout zurücksetzen", "Réinit. disposition", "Resetuj układ", "Redefinir layout", "Ripristina layout", "Rivendos Pamjen" } },

            // ------------ Market ticket tooltips
            { "market.pirate_ticket_title", new[] { "Korsan Adası Bileti", "Pirate Island Ticket", "Pirateninsel-Ticket", "Billet Île Pirate", "Bilet Wyspy Piratów", "Bilhete Ilha Pirata", "Biglietto Isola Pirata", "Biletë e Ishullit Pirat" } },
            { "market.pirate_ticket_desc",  new[] { "Korsan Adası'na giriş yapmak için kullanılır.", "Used to enter Pirate Island.", "Ermöglicht den Zutritt zur Pirateninsel.", "Utilisé pour entrer sur l'Île des Pirates.", "Służy do wejścia na Wyspę Piratów.", "Usado para entrar na Ilha Pirata.", "Usato per entrare nell'Isola dei Pirati.", "Përdoret për të hyrë në Ishullin e Piratëve." } },
            { "market.trade_item_desc",     new[] { "Oyuncular arası güvenli eşya ve para takası başlatmak için kullanılır.", "Used to initiate a secure trade of items and currency with another player.", "Ermöglicht einen sicheren Handel von Gegenständen und Währung mit anderen Spielern.", "Utilisé pour lancer un échange sécurisé d'objets et de devises entre joueurs.", "Służy do rozpoczęcia bezpiecznej wymiany przedmiotów i waluty z innymi graczami.", "Usado para iniciar uma troca segura de itens e moedas entre jogadores.", "Usato per avviare uno scambio sicuro di oggetti e valute tra giocatori.", "Përdoret për të nisur një shkëmbim të sigurt artikujsh dhe parash me një lojtar tjetër." } },

            // ------------ Harita ipucu
            { "map.jump_to",            new[] { "Atlamak için tıkla: {0}", "Click to jump: {0}", "Klicken zum Springen: {0}", "Cliquer pour sauter : {0}", "Kliknij, aby skoczyć: {0}", "Clique para saltar: {0}", "Clicca per saltare: {0}", "Kliko për të kërcyer: {0}" } },

            // ------------ Trade system: invite / window / pickers / quantity
            { "trade.no_ticket",           new[] { "Ticaret Biletiniz yok! Markette 10.000 inciye satın alabilirsiniz.", "You have no Trade Ticket! Buy one in the Market for 10,000 Pearls.", "Du hast kein Handelsticket! Kaufe eines im Markt für 10.000 Perlen.", "Vous n'avez pas de Billet d'échange ! Achetez-en un au Marché pour 10 000 Perles.", "Nie masz Biletu Handlu! Kup go w Sklepie za 10 000 Pereł.", "Você não tem Bilhete de Troca! Compre no Mercado por 10.000 Pérolas.", "Non hai un Biglietto Scambio! Acquistalo nel Mercato per 10.000 Perle.", "Nuk ke Biletë Tregtie! Bli një në Treg për 10.000 Perla." } },
            { "trade.select_target",       new[] { "Ticaret teklifi göndermek için bir oyuncu gemisi hedeflemelisiniz!", "You must target a player ship to send a trade offer!", "Du musst ein Spielerschiff anvisieren, um ein Handelsangebot zu senden!", "Vous devez cibler un navire de joueur pour envoyer une offre d'échange !", "Musisz namierzyć statek gracza, aby wysłać ofertę handlu!", "Você deve mirar no navio de um jogador para enviar uma oferta de troca!", "Devi selezionare la nave di un giocatore per inviare un'offerta di scambio!", "Duhet të shënjestrosh anijen e një lojtari për të dërguar ofertë tregtie!" } },
            { "trade.self_target",         new[] { "Kendinize ticaret teklifi gönderemezsiniz!", "You cannot send a trade offer to yourself!", "Du kannst dir selbst kein Handelsangebot senden!", "Vous ne pouvez pas vous envoyer une offre d'échange !", "Nie możesz wysłać oferty handlu do samego siebie!", "Você não pode enviar uma oferta de troca para si mesmo!", "Non puoi inviare un'offerta di scambio a te stesso!", "Nuk mund t'i dërgosh ofertë tregtie vetes!" } },
            { "trade.too_far",             new[] { "Hedef oyuncu ticaret için çok uzakta! (Maksimum mesafe: 0.08)", "Target player is too far away to trade!", "Der Zielspieler ist zu weit für den Handel entfernt!", "Le joueur cible est trop loin pour échanger !", "Gracz docelowy jest za daleko na handel!", "O jogador alvo está muito longe para negociar!", "Il giocatore bersaglio è troppo lontano per scambiare!", "Lojtari i synuar është shumë larg për tregti!" } },
            { "trade.invite_sent",         new[] { "{0} oyuncusuna ticaret teklifi gönderildi...", "Trade offer sent to {0}...", "Handelsangebot an {0} gesendet...", "Offre d'échange envoyée à {0}...", "Wysłano ofertę handlu do {0}...", "Oferta de troca enviada para {0}...", "Offerta di scambio inviata a {0}...", "Oferta e tregtisë iu dërgua {0}..." } },
            { "trade.invite_title",        new[] { "TİCARET DAVETİ", "TRADE INVITATION", "HANDELSEINLADUNG", "INVITATION D'ÉCHANGE", "ZAPROSZENIE DO HANDLU", "CONVITE DE TROCA", "INVITO SCAMBIO", "FTESË TREGTIE" } },
            { "trade.invite_msg",          new[] { "<b>{0}</b> sana ticaret teklifi gönderdi.\nKabul ediyor musun?", "<b>{0}</b> sent you a trade invitation.\nDo you accept?", "<b>{0}</b> hat dir eine Handelseinladung gesendet.\nNimmst du an?", "<b>{0}</b> vous a envoyé une invitation d'échange.\nAcceptez-vous ?", "<b>{0}</b> wysłał ci zaproszenie do handlu.\nAkceptujesz?", "<b>{0}</b> enviou um convite de troca.\nVocê aceita?", "<b>{0}</b> ti ha inviato un invito di scambio.\nAccetti?", "<b>{0}</b> të dërgoi një ftesë tregtie.\nA e pranon?" } },
            { "trade.accept",              new[] { "Kabul Et", "Accept", "Annehmen", "Accepter", "Akceptuj", "Aceitar", "Accetta", "Prano" } },
            { "trade.decline",             new[] { "Reddet", "Decline", "Ablehnen", "Refuser", "Odrzuć", "Recusar", "Rifiuta", "Refuzo" } },
            { "trade.window_title",        new[] { "KORSAN TAKAS MASASI", "PIRATE TRADE TABLE", "PIRATEN-HANDELSTISCH", "TABLE D'ÉCHANGE PIRATE", "STÓŁ HANDLU PIRATÓW", "MESA DE TROCA PIRATA", "TAVOLO SCAMBI PIRATA", "TRYEZA E SHKËMBIMIT PIRAT" } },
            { "trade.you",                 new[] { "Sen", "You", "Du", "Vous", "Ty", "Você", "Tu", "Ti" } },
            { "trade.gold_colon",          new[] { "Altın:", "Gold:", "Gold:", "Or :", "Złoto:", "Ouro:", "Oro:", "Ar:" } },
            { "trade.pearl_colon",         new[] { "İnci:", "Pearl:", "Perle:", "Perle :", "Perła:", "Pérola:", "Perla:", "Perlë:" } },
            { "trade.status_waiting",      new[] { "Durum: Bekleniyor", "Status: Waiting", "Status: Warten", "Statut : En attente", "Status: Oczekiwanie", "Status: Aguardando", "Stato: In attesa", "Statusi: Duke pritur" } },
            { "trade.status_confirmed",    new[] { "Durum: Onaylandı", "Status: Confirmed", "Status: Bestätigt", "Statut : Confirmé", "Status: Potwierdzono", "Status: Confirmado", "Stato: Confermato", "Statusi: Konfirmuar" } },
            { "trade.bottom_hint",         new[] { "Slota tıkla veya eşya sürükle (Sağ/Sol tık: temizle)", "Click a slot or drag item (Right/Left click: clear)", "Slot anklicken oder Item ziehen (Klick: leeren)", "Cliquez sur un emplacement ou glissez un objet", "Kliknij slot lub przeciągnij przedmiot", "Clique no espaço ou arraste o item", "Clicca uno slot o trascina un oggetto", "Kliko një vend ose zvarrit një artikull" } },
            { "trade.bottom_both_confirmed", new[] { "Her iki taraf onayladı! Takas işleniyor...", "Both sides confirmed! Processing trade...", "Beide Seiten bestätigt! Handel wird ausgeführt...", "Les deux côtés ont confirmé ! Échange en cours...", "Obie strony potwierdziły! Przetwarzanie...", "Ambos confirmaram! Processando troca...", "Entrambi confermati! Elaborazione scambio...", "Të dyja palët konfirmuan! Shkëmbimi po kryhet..." } },
            { "trade.btn_confirm",         new[] { "Onayla", "Confirm", "Bestätigen", "Confirmer", "Potwierdź", "Confirmar", "Conferma", "Konfirmo" } },
            { "trade.btn_confirmed",       new[] { "Onaylandı", "Confirmed", "Bestätigt", "Confirmé", "Potwierdzono", "Confirmado", "Confermato", "Konfirmuar" } },
            { "trade.btn_cancel",          new[] { "İptal Et", "Cancel", "Abbrechen", "Annuler", "Anuluj", "Cancelar", "Annulla", "Anulo" } },
            { "trade.btn_max",             new[] { "Max", "Max", "Max", "Max", "Maks", "Máx", "Max", "Maks" } },
            { "trade.picker_title",        new[] { "EŞYA SEÇİN", "SELECT ITEM", "ITEM WÄHLEN", "CHOISIR UN OBJET", "WYBIERZ PRZEDMIOT", "ESCOLHER ITEM", "SELEZIONA OGGETTO", "ZGJIDH ARTIKULLIN" } },
            { "trade.picker_empty",        new[] { "Geminde takasa koyulabilecek başka eşya kalmadı.", "No more tradable items available on your ship.", "Keine weiteren handelbaren Items auf deinem Schiff.", "Plus aucun objet échangeable sur votre navire.", "Brak kolejnych przedmiotów do wymiany na statku.", "Nenhum outro item negociável no seu navio.", "Nessun altro oggetto scambiabile sulla tua nave.", "Nuk ka më artikuj të shkëmbyeshëm në anijen tënde." } },
            { "trade.picker_hint",         new[] { "Adedi belirlemek için bir eşyaya tıkla", "Click an item to choose quantity", "Klicke ein Item, um die Menge zu wählen", "Cliquez sur un objet pour choisir la quantité", "Kliknij przedmiot, aby wybrać ilość", "Clique em um item para definir a quantidade", "Clicca un oggetto per scegliere la quantità", "Kliko një artikull për të zgjedhur sasinë" } },
            { "trade.qty_title",           new[] { "MİKTAR BELİRLE", "SET QUANTITY", "MENGE FESTLEGEN", "DÉFINIR QUANTITÉ", "USTAL ILOŚĆ", "DEFINIR QUANTIDADE", "IMPOSTA QUANTITÀ", "CAKTO SASINË" } },
            { "trade.qty_available",       new[] { "Mevcut: {0}", "Available: {0}", "Verfügbar: {0}", "Disponible : {0}", "Dostępne: {0}", "Disponível: {0}", "Disponibile: {0}", "Në dispozicion: {0}" } },
            { "trade.qty_put",             new[] { "Koy", "Place", "Setzen", "Placer", "Umieść", "Colocar", "Inserisci", "Vendos" } },
            { "trade.qty_remove",          new[] { "Kaldır", "Remove", "Entfernen", "Retirer", "Usuń", "Remover", "Rimuovi", "Hiq" } },
            { "trade.qty_zero_remove",     new[] { "Sıfır girersen slottan kaldırılır", "Entering 0 clears the slot", "0 leert den Slot", "Entrer 0 vide l'emplacement", "Wpisanie 0 czyści slot", "Digitar 0 limpa o espaço", "Inserire 0 svuota lo slot", "Vendosja e 0 pastron vendin" } },
            { "trade.cancel_confirm_title", new[] { "TİCARETİ İPTAL ET?", "CANCEL TRADE?", "HANDEL ABBRECHEN?", "ANNULER L'ÉCHANGE ?", "ANULOWAĆ HANDEL?", "CANCELAR TROCA?", "ANNULLARE LO SCAMBIO?", "TË ANULOHET TREGTIA?" } },
            { "trade.cancel_confirm_msg",  new[] { "Devam eden ticaret oturumunu iptal etmek istediğinize emin misiniz?", "Are you sure you want to cancel the ongoing trade session?", "Möchtest du den laufenden Handel wirklich abbrechen?", "Êtes-vous sûr de vouloir annuler l'échange en cours ?", "Czy na pewno chcesz anulować bieżącą sesję handlu?", "Tem certeza de que deseja cancelar a troca em andamento?", "Sei sicuro di voler annullare lo scambio in corso?", "Je i sigurt që dëshiron ta anulosh këtë shkëmbim?" } },
            { "trade.yes_cancel",          new[] { "Evet, İptal Et", "Yes, Cancel", "Ja, abbrechen", "Oui, annuler", "Tak, anuluj", "Sim, cancelar", "Sì, annulla", "Po, Anulo" } },
            { "trade.go_back",             new[] { "Geri Dön", "Go Back", "Zurück", "Retour", "Wróć", "Voltar", "Indietro", "Kthehu" } },
            { "trade.completed_msg",       new[] { "Takas başarıyla tamamlandı! Karşılıklı eşyalar aktarıldı.", "Trade completed successfully! Items transferred.", "Handel erfolgreich abgeschlossen! Gegenstände übertragen.", "Échange terminé avec succès ! Objets transférés.", "Handel zakończony pomyślnie! Przedmioty przekazane.", "Troca concluída com sucesso! Itens transferidos.", "Scambio completato con successo! Oggetti trasferiti.", "Shkëmbimi u përfundua me sukses! Artikujt u transferuan." } },
            { "trade.nothing",             new[] { "hiçbir şey", "nothing", "nichts", "rien", "nic", "nada", "nulla", "asgjë" } },
            { "trade.logbook_entry",       new[] { "{0} oyuncusuna {1} verip karşılığında {2} aldın.", "Traded with {0}: gave {1} and received {2}.", "Handel mit {0}: {1} gegeben und {2} erhalten.", "Échangé avec {0} : donné {1} et reçu {2}.", "Wymiana z {0}: oddano {1} i otrzymano {2}.", "Negociado com {0}: deu {1} e recebeu {2}.", "Scambio con {0}: dato {1} e ricevuto {2}.", "Shkëmbim me {0}: dhe {1} dhe more {2}." } },
            { "trade.err_invalid_qty",     new[] { "Geçersiz miktar!", "Invalid quantity!", "Ungültige Menge!", "Quantité invalide !", "Nieprawidłowa ilość!", "Quantidade inválida!", "Quantità non valida!", "Sasi e pavlefshme!" } },
            { "trade.err_not_enough",      new[] { "Yetersiz miktar!", "Insufficient quantity!", "Nicht genügend vorhanden!", "Quantité insuffisante !", "Niewystarczająca ilość!", "Quantidade insuficiente!", "Quantità insufficiente!", "Sasi e pamjaftueshme!" } },
            { "trade.err_slots_full",      new[] { "Tüm takas slotları dolu! Önce mevcut bir slota tıklayıp kaldır.", "All trade slots are full! Click an existing slot to clear it first.", "Alle Handels-Slots sind voll! Leere zuerst einen Slot.", "Tous les emplacements sont pleins ! Videz-en un d'abord.", "Wszystkie sloty są pełne! Najpierw zwolnij slot.", "Todos os espaços estão cheios! Limpe um antes.", "Tutti gli slot sono pieni! Liberane uno prima.", "Të gjitha vendet e shkëmbimit janë plot! Pastro një vend më parë." } },
            { "trade.err_no_currency_input", new[] { "Envanter verisine ulaşılamadı.", "Inventory data unavailable.", "Inventardaten nicht verfügbar.", "Données d'inventaire indisponibles.", "Dane ekwipunku niedostępne.", "Dados do inventário indisponíveis.", "Dati inventario non disponibili.", "Të dhënat e inventarit nuk janë të disponueshme." } },
            { "trade.cancelled_prefix",    new[] { "Ticaret iptal edildi: {0}", "Trade cancelled: {0}", "Handel abgebrochen: {0}", "Échange annulé : {0}", "Handel anulowany: {0}", "Troca cancelada: {0}", "Scambio annullato: {0}", "Tregtia u anulua: {0}" } },
            { "trade.failed_prefix",       new[] { "Ticaret başarısız: {0}", "Trade failed: {0}", "Handel fehlgeschlagen: {0}", "Échec de l'échange : {0}", "Handel nie powiódł się: {0}", "Falha na troca: {0}", "Scambio fallito: {0}", "Shkëmbimi dështoi: {0}" } },
        };
        // ------------------------------------------------------------------
        // Arnavutça Unity tablo yedegi: GetUnityTableFallback, dil kodu "sq"
        // ile basliyorsa bu tabloya bakar; anahtar yoksa null doner.
        // ------------------------------------------------------------------
        public static readonly Dictionary<string, string> AlbanianUnityTable = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            // ---- Yaygin UI kisayollari ----
            { "Seamap", "Harta Detare" }, { "Market", "Tregu" }, { "Quests", "Misionet" },
            { "Fleet", "Flota" }, { "Tender", "Ankandi" }, { "Ship", "Anija" },
            { "Settings", "Cilësimet" }, { "Fire", "Qëllo" }, { "Seize", "Pushto" },
            { "StopFire", "Ndalo Zjarrin" }, { "Cannonball", "Gjyle" },
            { "Harpoon", "Fuzhnjë" }, { "Repair", "Riparo" }, { "Global", "Global" },
            { "HollowCannonball", "Gjyle e Zbrazët" }, { "EliteCannonball", "Gjyle Elite" },
            { "WoodHarpoon", "Fuzhnjë Druri" }, { "EliteHarpoon", "Fuzhnjë Elite" },
            { "Send", "Dërgo" }, { "Quit", "Dil" },
            { "EliteShip", "Anije Elite" },
            { "EliteShipInfo", "Sundimtari i detrave, zgjedhja e vërtetë e piratëve të vërtetë, një anije legjendare pirate!" },
            { "CannonballInfo", "Shkakton dëm dhe shpërthen në goditje. Krijon shkatërrim masiv!" },
            { "HarpoonInfo", "Goditje e saktë dhe e shpejtë! Shpon objektivin, shkakton dëm të lartë." },
            { "CannonInfo", "E shtënë e fuqishme dhe shkatërruese! Shkakton dëm të madh, mposht armiqtë." },

            // ---- Market / Fleet / Leaderboard ----
            { "Buy", "Bli" }, { "Amount", "Sasia" },
            { "Gold", "Ar" }, { "Pearl", "Perlë" }, { "Information", "Informacion" },
            { "Members", "Anëtarët" }, { "Donation", "Dhurim" },
            { "FleetName", "Emri i Flotës" }, { "FleetTag", "Etiketa e Flotës" },
            { "FleetLeader", "Udhëheqësi i Flotës" }, { "FleetMemberCount", "Numri i Anëtarëve të Flotës" },
            { "FleetDescription", "Përshkrimi i Flotës" }, { "FleetNoPerm", "Nuk ke leje ta shohësh këtë faqe!" },
            { "Announcement", "Njoftim" }, { "Yes", "Po" }, { "No", "Jo" },
            { "Leave", "Largohu" }, { "SureFleetLeave", "Je i sigurt që dëshiron të largohesh nga flota?" },
            { "Edit", "Ndrysho" }, { "Applications", "Aplikimet" },
            { "RestartFleetEffect", "Rinis lojën që ndryshimet e rolit të flotës të hyjnë në fuqi!" },
            { "FleetName/Tag", "Emri / Etiketa e Flotës" }, { "CreateFleet", "Krijo Flotë" }, { "SearchFleet", "Kërko Flotë" },
            { "Info", "Info" }, { "SureQuest", "Je i sigurt që dëshiron ta marrësh këtë mision?" },
            { "Confirmation", "Konfirmim" }, { "SureQuestBreakUp", "Je i sigurt që dëshiron ta anulosh këtë mision?" },
            { "AcceptQuest", "Prano Misionin" }, { "CancelQuest", "Anulo Misionin" },
            { "ResetKeys", "Rivendos Çelësat" }, { "MapBorders", "Kufijtë e Hartës" },
            { "AutoFire", "Zjarr Automatik" }, { "MiniQuest", "Mini Mision" }, { "FpsLimitvSync", "Kufiri FPS (vSync)" },
            { "FPSCounter", "Matësi FPS" }, { "Center", "Qendërzo" }, { "Gunpowder", "Barut" },
            { "Armor", "Armaturë" }, { "Speed", "Guri i Shpejtësisë" }, { "Rocket", "Zjarr Qiellor" },
            { "GunpowderSoon", "Barut (SË SHPEJTI)" }, { "ArmorSoon", "Armaturë (SË SHPEJTI)" },
            { "SpeedstoneSoon", "Guri i Shpejtësisë (SË SHPEJTI)" }, { "RocketSoon", "Raketë (SË SHPEJTI)" },
            { "Designs", "Dizajnet" }, { "Balls", "Gjylet" }, { "SelectDesign", "Zgjidh Dizajnin" },
            { "Inventory", "Inventari" }, { "Equipped", "E Pajisur" }, { "Transfer", "Transfero" },
            { "Leaderboard", "Renditja" }, { "Place", "Vendi" }, { "Name", "Emri" }, { "Point", "Pikë" },
            { "Profile", "Profili" },
            { "ExperiencePoint", "Pikë Përvoje: " }, { "ElitePoint", "Pikë Elite: " },
            { "BattlePoint", "Pikë Beteje: " }, { "PlayerSunk", "Lojtarë të Fundosur:" },
            { "NpcSunk", "NPC të Fundosur: " }, { "DamageDealtPlayers", "Dëmi ndaj Lojtarëve: " },
            { "DamageDealtNpcs", "Dëmi ndaj NPC-ve: " }, { "DamageDealtTowers", "Dëmi ndaj Kullave: " },
            { "NumberSunk", "Herë të Fundosur: " }, { "RegistrationDate", "Data e Regjistrimit: " },
            { "EnterCode", "Vendos Kodin" }, { "Logbook", "Ditari i Lundrimit" }, { "MakeanOffer", "Bëj një Ofertë" },
            { "FleetUpgrade", "Përmirësim Flote" }, { "Tower", "Kullë" }, { "HealthPoint", "Pikë Shëndeti:" },
            { "Number", "Numër" }, { "TowerNumber", "Numri i Kullës" }, { "Level", "Niveli" },
            { "Upgrade", "Përmirëso" }, { "SuccessfullyUpgraded", "U Përmirësua me Sukses!" },

            // ---- Login / register ----
            { "Username", "Emri i Përdoruesit" }, { "Password", "Fjalëkalimi" }, { "Login", "HYR" },
            { "Register", "Regjistrohu" }, { "LeagueOfSeaPlayers", "LOJTARËT E LEAGUE OF SEA" },
            { "Registered", "REGJISTRUAR" }, { "OnlineNow", "ONLINE" },

            // ---- Shop / equip ----
            { "Cannon", "Top:" }, { "Speed:", "Shpejtësia:" }, { "Damage:", "Dëmi:" }, { "Amount:", "Sasia:" },
            { "Boat", "Varkë" }, { "VideoMode", "Modaliteti Video" }, { "YouWereSunk", "U fundose nga {0}." },
            { "SystemShip", "Anije sistemi" },
            { "IslandCaptured", "<color=#FFFF00>Harta - {0}</color> u pushtua nga <color=#FF0000>{1}</color>!" },
            { "AdmiralAppeared", "{0} u shfaq në {1}!" }, { "YouSank", "Ti fundose {0}." },
            { "YouSankTimes", "Ti fundose {0} {1} herë." }, { "YouWonBp", "Fitove {0} pikë beteje." },
            { "NoGunpowder", "Nuk ke barut!" }, { "NoArmor", "Nuk ke armaturë!" },
            { "TenderWon", "Fitove {0}x {1} nga ankandi." },
            { "YouBanned", "<color=#FFFF00>Sistemi:</color> <color=#FF0000>Jeni bllokuar!</color>\n" },
            { "YouBannedDate", "<color=#FFFF00>Data:</color> {0}.\n" },
            { "YouBannedMessage", "<color=#FFFF00>Mesazhi:</color> {0}.\n" },
            { "ChatConnectionSuccessful", "<color=#FFFF00>Sistemi:</color> Jeni lidhur me bisedën.\n" },
            { "BoughtSuccessfuly", "{0}x {1} u ble me sukses!" },
            { "DontHaveDesign", "Nuk e ke ende këtë dizajn!" }, { "Rank", "Grada" },
            { "NotEnoughHarpoon", "Nuk ka mjaftueshëm fuzhnja!" }, { "NotEnoughCannonball", "Nuk ka mjaftueshëm gjyle!" },
            { "NoCannon", "Nuk ke top!" },
            { "TowerUpgraded", "<color=#FFFF00>Harta - {0} Kulla - {1} u përmirësua në Nivelin {2}!</color>" },
            { "WelcomeToSea", "Mirë se erdhe në det!" }, { "ReportedSuccessfuly", "{0} u raportua me sukses!" },
            { "NotOnline", "{0} nuk është online." },
            { "ChatTo", "<link=\"{0}\"><color=#EFC0FF>Ti për {0}:</color> <color=white>{1}</color></link>" },
            { "ChatFrom", "<link=\"{0}\"><color=#BF00FF>Nga {0} për ty:</color> <color=white>{1}</color></link>" },
            { "KickedFromMod", "<color=#FFFF00>U nxore jashtë nga moderatori!</color>" },
            { "BannedFromMod", "<color=#FFFF00>U bllokove nga moderatori!</color>" },
            { "ChatClosed", "<color=#FFFF00><Sistemi> Biseda u Mbyll!</color>" },
            { "ChatOpened", "<color=#FFFF00><Sistemi> Biseda u Hap!</color>" },

            // ---- Fleet system ----
            { "FleetNameExist", "Emri i flotës ekziston tashmë." },
            { "FleetTagExist", "Etiketa e flotës ekziston tashmë." },
            { "FleetCreatedSuccessfuly", "Flota u krijua me sukses." },
            { "FleetNameTagEmpty", "Emri ose etiketa e flotës është bosh." },
            { "FleetNameBetween", "Emri i flotës duhet të jetë nga 3 deri në 20 karaktere." },
            { "FleetTagBetween", "Etiketa e flotës duhet të jetë nga 1 deri në 4 karaktere." },
            { "FleetFound", "Flota u gjet: " },
            { "AnnouncementMade", "Njoftimi u krye!" }, { "AnnouncementMadeRPC", "<color=yellow>{0}</color> <color=orange>bëri një njoftim:</color>\n{1}" },
            { "NoPermission", "Nuk ke leje!" }, { "RoleChangedSuccessfuly", "Roli u ndryshua me sukses!" },
            { "RestartGameTakeEffect", "Rinis lojën që ndryshimet e rolit të flotës të hyjnë në fuqi." },

            // ---- Quests ----
            { "QuestCompleted", "Misioni u Përfundua: " }, { "YouWon", "Fitove!" }, { "YouLost", "Humbe!" },
            { "YouLostBid", "Humbe ofertën: " }, { "Tp", "Pikë Përvoje" }, { "PrizeWon", "Fitove {0}x {1}." },
            { "CantJump", "Nuk mund të kërcesh në këtë hartë!" }, { "DailyQuest", "Mision Ditor" },
            { "Jump", "Kërce në Hartë" }, { "Disconnected", "Lidhja u shkëput!" },
            { "ApplicationSent", "Aplikimi u dërgua me sukses!" },
            { "VersionError", "Një version i ri është i disponueshëm." },
            { "ExamQuest", "Mision Provimi" },
            { "YouCantTakeExam", "Nuk mund ta marrësh misionin e provimit pa përfunduar misionet e tjera! (Përjashto misionet ditore)" },

            // ---- Mission names ----
            { "Pirate Hunt", "Gjuetia e Piratëve" }, { "Destroy Fleet", "Shkatërro Flotën" }, { "End of War", "Fundi i Luftës" },
            { "Siege Fortress", "Rrethimi i Kështjellës" }, { "Bloody Raid", "Sulm i Përgjakshëm" }, { "Sea Battle", "Betejë Detare" },
            { "Enemy Blockade", "Bllokada Armike" }, { "Cannon Fire", "Zjarr Topash" }, { "Defend Harbor", "Mbro Portin" },
            { "Naval Supremacy", "Epërsia Detare" }, { "Crush Rebellion", "Shtyp Rebelimin" }, { "Assault Wave", "Vala e Sulmit" },
            { "Deadly Ambush", "Pritë Vdekjeprurëse" }, { "Capture Ship", "Kap Anijen" }, { "Guard Convoy", "Ruaj Konvojin" },
            { "Coastal Bombardment", "Bombardim Bregdetar" }, { "Tide of Battle", "Batica e Betejës" },
            { "Fortress Attack", "Sulm ndaj Kështjellës" }, { "Retaliation Strike", "Goditje Hakmarrëse" },
            { "Triumph at Sea", "Triumf në Det" }, { "Black Flag", "Flamuri i Zi" }, { "Storm Front", "Fronti i Stuhisë" },
            { "Clear Waters", "Ujëra të Kthjellëta" }, { "Final Showdown", "Përballja Finale" }, { "War Drum", "Daullja e Luftës" },

            // ---- Profile / settings ----
            { "Nickname:", "Nofka:" }, { "LeavingFleetDate", "Data e Largimit nga Flota (Mund t'i bashkohet Flotës pas 24 Orësh):" },
            { "NicknameChangeDate", "Data e Ndryshimit të Nofkës (Mund të ndryshohet sërish pas 24 Orësh):" },
            { "TypeNewNickname", "Shkruaj këtu nofkën tënde të re.." }, { "Change", "Ndrysho" },
            { "NicknameTooShort", "Nofka duhet të ketë nga 3 deri në 20 karaktere!" },
            { "NicknameInvalidCharacters", "Nofka Përmban Karaktere të Pavlefshme!" },
            { "NicknameChanged", "Nofka u Ndryshua me Sukses!\nRinis Lojën!" },
            { "NicknameAlreadyExist", "Nofka Përdoret Tashmë nga Dikush Tjetër!" },
            { "DoYouWantToLeave", "Dëshiron të largohesh nga flota?" },

            // ---- Sentinel, misc ----
            { "Fleet not found.", "Flota nuk u gjet!" }, { "PVE", "Nuk mund të sulmosh armiqtë në hartat PVE!" },
            { "ExperiencePointLeaderboard", "Pikë Përvoje" }, { "BattlePointLeaderboard", "Pikë Beteje" },
            { "PlayerSunkLeaderboard", "Lojtarë të Fundosur" }, { "NpcSunkLeaderboard", "NPC të Fundosur" },
            { "DamageDealtToPlayersLeaderboard", "Dëmi ndaj Lojtarëve" }, { "DamageDealtToTowersLeaderboard", "Dëmi ndaj Kullave" },
            { "TotalDeadLeaderboard", "Herë të Fundosur" }, { "EventPointLeaderboard", "Pikë Eventi" },
            { "RankCalculation", "Llogaritja e Gradës" }, { "ElitePointLeaderboard", "Pikë Elite" },
            { "IslandUnderAttack", "<color=#FFFF00>Ishulli i Hartës - {0}</color> është nën sulm!" },
            { "UpgradeTower", "Përmirëso Kullën" }, { "SecondMap", "Harta e 2-të" },
            { "[GAME]reset30", "Serveri do të riniset pas 30 minutash!" }, { "[GAME]reset15", "Serveri do të riniset pas 15 minutash!" },
            { "[GAME]reset10", "Serveri do të riniset pas 10 minutash!" }, { "[GAME]reset5", "Serveri do të riniset pas 5 minutash!" },
            { "[GAME]reset1", "Serveri do të riniset pas 1 minute!" },
            { "CheckYourInternetConnection", "Kontrollo lidhjen tënde të internetit!" },
            { "CantLoginVpn", "Nuk mund të hysh me VPN!" },
            { "FillAllFields", "Ju lutem plotësoni të gjitha fushat e detyrueshme!" },
            { "Healball", "Gjyle Shëruese" }, { "Hollowball", "Gjyle e Zbrazët" }, { "Eliteball", "Gjyle Elite" },
            { "Cannon15I", "Top 15 Paund" }, { "JoystickSpeed", "Shpejtësia e Joystick" },
            { "WelcomeLanguage", "Mirë se erdhe në League of Sea, pirat! Mund të zgjedhësh gjuhën tënde për të luajtur lojën në gjuhën amtare!" },
            { "Email is not allowed!", "E-mail-i nuk lejohet! (Gmail / Hotmail / Outlook)" },
            { "UsernameMustBeBetween", "Emri i përdoruesit duhet të ketë nga 3 deri në 20 karaktere!" },
            { "PasswordMustBeBetween", "Fjalëkalimi duhet të ketë nga 6 deri në 20 karaktere!" },
            { "UsernameContainsInvalidCharacters", "Emri i përdoruesit përmban karaktere të pavlefshme!" },
            { "Sounds", "Tingujt" }, { "OwnTower", "Nuk mund të sulmosh ishullin tënd!" },
            { "You have already applied to this fleet", "Ke aplikuar tashmë në këtë flotë!" },
            { "Items", "Artikujt" }, { "SpeedStone", "Guri i Shpejtësisë" },
            { "SpeedStoneInfo", "Lëvizshmëri maksimale, ritëm i pandalshëm. Domino fushën e betejës me një shpejtësi të pamundur për t'u kapur." },
            { "NotEnoughRocket", "Nuk ka mjaftueshëm raketa!" }, { "FireworkCannonball", "Gjyle Fishekzjarri" },
            { "LeaderboardRefresh", "Renditja përditësohet çdo 30 minuta!" },
            { "MarketHealText", "Sjell jetë kudo që prek. Shëron edhe plagët më të thella!" },
            { "MarketGunpowderText", "Një gjë e vogël, një katastrofë e madhe. Gjiganti i heshtur brenda tytës!" },
            { "MarketArmorText", "Thith dëmin dhe mbron anijen tënde. Mburoja më e fortë e detit!" },
            { "MarketRocketText", "Lë një gjurmë tymi pas dhe mban një katastrofë në majë." },
            { "Discount", "Zbritje" }, { "Configuration", "Konfigurimi" }, { "JumpButton", "Butoni i Kërcimit" },
            { "FriendlyFire", "Nuk mund të qëllosh një anëtar të flotës!" },
            { "Width", "Gjerësia" }, { "Height", "Lartësia" }, { "Spy", "Spiun" },
            { "Fireworkball", "Gjyle Fishekzjarri" }, { "Snowball", "Gjyle Bore" },
            { "IslandBonus", "Bonusi i ishullit" }, { "FriendlyFleets", "Flota Aleate" }, { "Add", "Shto" },
            { "LastHitPrize", "{0} bëri goditjen e fundit dhe fitoi {1}!" },
            { "MultiAccountBlocked", "Përdorimi i llogarive të shumëfishta është i ndaluar!" },
            { "NewPlayerBonus", "Bonusi për lojtar të ri" },
            { "WebOnlyMobile", "Web Client është i disponueshëm vetëm në pajisje celulare." },
            { "Killboard", "Tabela e Vrasjeve" }, { "Deck", "Kuverta" },
            { "DeckInfo", "Ofron më shumë vende për topa falë platformës së zgjeruar." },
        };
        /// <summary>
        /// Looks a key up only in AlbanianUnityTable, and only for language codes beginning with
        /// sq, so "sq", "sq-AL" and "SQ" all qualify while every other language gets null. Unlike
        /// GetForLanguage, it never falls back to the key or to the Turkish column: null on any
        /// miss lets the caller tell a real Albanian string from no answer and keep its own text.
        /// Keys here are plain names such as Seamap or YouSankTimes rather than the dotted keys of
        /// the main table. The map's comparer makes them case-insensitive. Example: ("sq-AL",
        /// "YouSankTimes", "X", 3) yields "Ti fundose X 3 herë."
        /// </summary>
        public static string GetUnityTableFallback(string langCode, string key, params object[] args)
        {
            // An empty or null key is rejected before any dictionary access, because TryGetValue
            // on a Dictionary throws for a null key. Returning null here matches the not-found
            // result below rather than the empty string GetForLanguage gives for the same input.
            if (string.IsNullOrEmpty(key)) return null;

            // Filled by TryGetValue inside the condition below, and read only after every check in
            // that condition has passed.
            string value;
            // The four checks short-circuit from left to right, so a null code never reaches
            // StartsWith and the table is never searched for other languages. A stored empty
            // string counts as missing, so the caller gets null instead of a blank label.
            // StartsWith with a two-letter prefix checks no separator, so any code opening with
            // those letters, such as "sqx", also uses the table.
            if (!string.IsNullOrEmpty(langCode)
                && langCode.StartsWith("sq", StringComparison.OrdinalIgnoreCase)
                && AlbanianUnityTable.TryGetValue(key, out value)
                && !string.IsNullOrEmpty(value))
            {
                // Formatting runs only when arguments were actually passed. Through params, a call
                // with no extra arguments arrives as an empty array, so a value like "U fundose
                // nga {0}." comes back with its {0} still in place in that case. An explicit null
                // array also skips formatting.
                if (args != null && args.Length > 0)
                {
                    // string.Format fills {0}, {1} and so on from args in order. Any exception it
                    // raises is swallowed and the unformatted value returned, for example a
                    // template that uses {1} when only one argument was passed. A mismatched
                    // translation therefore shows its raw placeholders instead of throwing into
                    // the UI code that called it.
                    try { return string.Format(value, args); }
                    catch { return value; }
                }
                // Reached when the key matched but no arguments were given. The stored Albanian
                // text is returned exactly as written, including the trailing space in
                // ExperiencePoint, the line break that ends YouBanned and any rich-text tags.
                return value;
            }

            // Bu dilde karsilik yoksa null don.
            return null;
        }

        /// <summary>
        /// Oyunun LanguageController arayüzünden alınan geçerli dil kodu.
        /// </summary>
        public static string GetCurrentLanguage()
        {
            // The code returned here is not checked in this method. Its one consumer in this
            // class, Get, hands it on to GetForLanguage, where GetLanguageIndex maps null, empty
            // or unrecognised codes to the Turkish column.
            return LanguageController.GetCurrentLanguageCode();
        }

        /// <summary>
        /// Dil kodunu çeviri dizisindeki sıraya eşler; bilinmeyen kod için 0 (tr) döner.
        /// </summary>
        public static int GetLanguageIndex(string langCode)
        {
            // Null or empty returns the first column before the loop runs, which also keeps the
            // StartsWith calls below from being made on null.
            if (string.IsNullOrEmpty(langCode)) return 0; // default: tr
            // An exact, case-insensitive match against LanguageCodes is tried first, so full codes
            // such as "pt-BR" or "sq-AL" and short ones such as "tr" or "it" resolve by their
            // position in that array. Reordering LanguageCodes therefore changes which translation
            // column every key returns unless all Translations arrays are reordered the same way.
            for (int i = 0; i < LanguageCodes.Length; i++)
            {
                // Returns at the first match, and the eight listed codes are distinct, so at most
                // one can match. Example: "PT-BR" equals "pt-BR" when case is ignored, so the
                // result is 5.
                if (string.Equals(LanguageCodes[i], langCode, StringComparison.OrdinalIgnoreCase)) return i;
            }
            // Prefix checks catch regional or longer codes that are not listed, such as "en-US" or
            // "en-GB", which fail the exact loop and land here on index 1. No separator is
            // required, so any string that opens with these letters matches, whatever follows.
            if (langCode.StartsWith("en", StringComparison.OrdinalIgnoreCase)) return 1;
            // German variants such as "de-AT" or "de-CH" map to column 2, the single German
            // translation.
            if (langCode.StartsWith("de", StringComparison.OrdinalIgnoreCase)) return 2;
            // French variants such as "fr-CA" or "fr-FR" use column 3.
            if (langCode.StartsWith("fr", StringComparison.OrdinalIgnoreCase)) return 3;
            // Polish codes such as "pl-PL" use column 4.
            if (langCode.StartsWith("pl", StringComparison.OrdinalIgnoreCase)) return 4;
            // Any Portuguese code, including "pt-PT" and bare "pt", shares column 5. That column
            // holds the texts listed under "pt-BR" in LanguageCodes, so every Portuguese variant
            // gets the Brazilian wording.
            if (langCode.StartsWith("pt", StringComparison.OrdinalIgnoreCase)) return 5;
            // Italian variants such as "it-CH" or "it-IT" use column 6.
            if (langCode.StartsWith("it", StringComparison.OrdinalIgnoreCase)) return 6;
            // Albanian codes other than the exact "sq-AL", such as bare "sq", reach column 7. The
            // same sq prefix test also opens GetUnityTableFallback, so both lookup paths agree on
            // which codes count as Albanian.
            if (langCode.StartsWith("sq", StringComparison.OrdinalIgnoreCase)) return 7;
            // Anything else falls back to Turkish index 0 instead of failing. This includes
            // "tr-TR", which has no prefix check of its own, and languages with no column at all,
            // such as "es".
            return 0;
        }

        /// <summary>
        /// Geçerli dile göre bir anahtara karşılık gelen metni döndürür.
        /// Eksik anahtar varsa anahtarın kendisi döndürülür.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // Reads the language again on every call rather than caching it, so a language switch
            // takes effect on the next lookup without any reset step. The args array is handed on
            // unchanged, and GetForLanguage applies the missing-key and formatting rules.
            return GetForLanguage(GetCurrentLanguage(), key, args);
        }

        /// <summary>
        /// Verilen dil koduna göre metin döndürür.
        /// </summary>
        public static string GetForLanguage(string langCode, string key, params object[] args)
        {
            // An empty or null key yields an empty string rather than null, so the result can be
            // assigned straight to a text field. This also keeps TryGetValue from receiving a null
            // key, which would throw.
            if (string.IsNullOrEmpty(key)) return "";

            // Holds the eight-column array for the key once TryGetValue succeeds, and stays null
            // otherwise.
            string[] entry;
            // The lookup ignores case because Translations was built with an ordinal
            // case-insensitive comparer, so "TRADE.Accept" finds "trade.accept". A null or empty
            // array is treated like a missing key. The tables are filled by collection
            // initializers, so two keys that differ only in case would make Add throw while the
            // class initializes. Keys must therefore stay unique when case is ignored.
            if (!Translations.TryGetValue(key, out entry) || entry == null || entry.Length == 0)
            {
                // A missing key returns the key itself, for example "trade.unknown", so
                // untranslated text appears on screen as its key instead of as a blank. No
                // formatting is applied on this path, even when arguments were passed.
                return key;
            }

            // Always in the range 0 to 7, because GetLanguageIndex returns either a LanguageCodes
            // position, one of its fixed prefix results or 0.
            int idx = GetLanguageIndex(langCode);
            // The bounds check matters only for an entry array shorter than the language list. In
            // that case the first item, the Turkish text, is used instead of throwing
            // IndexOutOfRangeException. Example: langCode "de-DE" gives index 2, so "trade.accept"
            // yields "Annehmen".
            string template = (idx >= 0 && idx < entry.Length) ? entry[idx] : entry[0];
            // With no extra arguments the template is returned as stored, so texts with
            // placeholders come back unfilled. Pass the values each key expects, for example three
            // for trade.logbook_entry (partner, given, received) or one for trade.qty_available.
            if (args != null && args.Length > 0)
            {
                // string.Format replaces {0}, {1} and so on from args in order. Example:
                // "trade.invite_sent" in English with args ["X"] becomes "Trade offer sent to
                // X...". A template that asks for more arguments than were given, or has a stray
                // brace, throws FormatException. The catch-all returns the raw template instead,
                // so formatting never makes this method throw.
                try { return string.Format(template, args); }
                catch { return template; }
            }
            // Plain path: the chosen column's text exactly as stored. Rich-text tags such as
            // <color=...> and <b>, and embedded \n line breaks, are returned as part of the
            // string.
            return template;
        }

        /// <summary>
        /// Oyunda enum key'i ile saklanan in-game item/cannon adlarını aktif dile göre döndürür.
        /// Henüz tabloda olmayan bir key gelirse olduğu gibi geri döner.
        /// </summary>
        public static string GetItemName(string itemKey)
        {
            // Empty or null input returns an empty string before the prefix is added, so the bare
            // key "item." is never looked up.
            if (string.IsNullOrEmpty(itemKey)) return "";
            // Item names are stored under an item. namespace in Translations, so "Cannon45I"
            // becomes "item.Cannon45I". The prefix keeps item names apart from UI keys such as
            // trade.accept or chat.fleet.
            string anahtar = "item." + itemKey;
            // Checking first lets the method return the bare item key on a miss. Calling Get
            // directly would instead return the prefixed "item.X" string through GetForLanguage's
            // missing-key path. The check ignores case through the table's comparer, so "gold"
            // also finds "item.Gold".
            if (Translations.ContainsKey(anahtar))
            {
                // Uses the current language with no arguments, so no formatting happens. Example:
                // "SpeedStone" under language "fr" resolves to column 3 and yields "Pierre de
                // vitesse".
                return Get(anahtar);
            }
            // Unknown items come back unchanged, so "Cannon105I" stays "Cannon105I". A new item
            // shows its raw key until an item. row is added with all eight texts in LanguageCodes
            // order.
            return itemKey;
        }
    }
}
