-- Stand-in seed: schema of a company database of the payroll program (one file per company).
CREATE TABLE DZIAL(X_I INTEGER PRIMARY KEY, Nazwa);
CREATE TABLE DRZEWO(X_I INTEGER PRIMARY KEY, X_ID, X_IDOD, X_IDDZ, X_IDZE);
CREATE TABLE STANOW(X_I INTEGER PRIMARY KEY, Nazwa);
CREATE TABLE PRACOWN(X_I INTEGER PRIMARY KEY, Nazwisko, Imie, Identyfikator, login, NrKartyRCP,
 X_IOddzial DEFAULT 0, X_IDzial DEFAULT 0, X_IZespol DEFAULT 0, X_IJednostka DEFAULT 0,
 X_IPrzelozony DEFAULT 0, X_IPracownika DEFAULT 0, Shared DEFAULT 0);
CREATE TABLE DANEOS(X_I INTEGER PRIMARY KEY, X_IPracownik, PESEL, nip, Data_urodzenia, Drugie_imie,
 Nazwisko_rodowe, Plec, Miejsce_urodzenia, Imie_ojca, Imie_matki, Nazwisko_rodowe_matki);
CREATE TABLE HISTORIA(X_I INTEGER PRIMARY KEY, X_IPracownik, Kalendarz, Email_sluzb, Tel_sluzb_1);
CREATE TABLE URZPRAC(X_I INTEGER PRIMARY KEY, X_IPracownik, X_IUrzadSkarbowy);
CREATE TABLE ADRESY(X_I INTEGER PRIMARY KEY, X_IPracownik,
 M_Ulica, M_Nr_domu, M_Nr_lokalu, M_Kod_pocztowy, M_Poczta, M_Miejscowosc, M_Gmina, M_Powiat, M_Wojewodztwo, M_Kraj, M_E_mail, M_Telefon, M_Telkom,
 Z_Ulica, Z_Nr_domu, Z_Nr_lokalu, Z_Kod_pocztowy, Z_Poczta, Z_Miejscowosc, Z_Gmina, Z_Powiat, Z_Wojewodztwo, Z_Kraj, Z_E_mail, Z_Telefon, Z_Telkom,
 K_Ulica, K_Nr_domu, K_Nr_lokalu, K_Kod_pocztowy, K_Poczta, K_Miejscowosc, K_Gmina, K_Powiat, K_Wojewodztwo, K_Kraj, K_E_mail, K_Telefon, K_Telkom,
 P_Ulica, P_Nr_domu, P_Nr_lokalu, P_Kod_pocztowy, P_Poczta, P_Miejscowosc, P_Gmina, P_Powiat, P_Wojewodztwo, P_Kraj, P_E_mail, P_Telefon, P_Telkom);
CREATE TABLE RACHUNKI(X_I INTEGER PRIMARY KEY, X_IPracownik, Bank_, Nr_rachunku_);
CREATE TABLE UMPRACA(X_I INTEGER PRIMARY KEY, X_IPracownik, Numer, Od, OkresOd, OkresDo, Wymiar, Stanowisko,
 X_ISkl01, X_ISkl02, X_ISkl03, X_ISkl04, X_ISkl05, X_ISkl06, X_ISkl07, X_ISkl08, X_ISkl09, X_ISkl10,
 X_ISkl11, X_ISkl12, X_ISkl13, X_ISkl14, X_ISkl15, X_ISkl16, X_ISkl17, X_ISkl18, X_ISkl19, X_ISkl20,
 X_01Wyliczony, X_02Wyliczony, X_03Wyliczony, X_04Wyliczony, X_05Wyliczony, X_06Wyliczony, X_07Wyliczony,
 X_08Wyliczony, X_09Wyliczony, X_10Wyliczony, X_11Wyliczony, X_12Wyliczony, X_13Wyliczony, X_14Wyliczony,
 X_15Wyliczony, X_16Wyliczony, X_17Wyliczony, X_18Wyliczony, X_19Wyliczony, X_20Wyliczony);
CREATE TABLE UMZLEC(X_I INTEGER PRIMARY KEY, X_IPracownik, Numer, Tresc, Kwota, Data_zawarcia_umowy,
 Data_rozpoczecia_pracy, Data_zakonczenia_pracy);
CREATE TABLE UMDZIELO(X_I INTEGER PRIMARY KEY, X_IPracownik, Numer, Tresc, Kwota, Data_zawarcia_umowy,
 Data_rozpoczecia_pracy, Data_zakonczenia_pracy);
CREATE TABLE UMWSPOLPRACY(X_I INTEGER PRIMARY KEY, X_IPracownik, Data_rozpoczecia_pracy, Data_zakonczenia_pracy);
CREATE TABLE UMORG(X_I INTEGER PRIMARY KEY, X_IPracownik, Data_rozpoczecia_pracy, Data_zakonczenia_pracy);
CREATE TABLE Stypend(X_I INTEGER PRIMARY KEY, X_IPracownik, Data_rozpoczecia_pracy, Data_zakonczenia_pracy);
CREATE TABLE PRAKTABS(X_I INTEGER PRIMARY KEY, X_IPracownik, Data_rozpoczecia_pracy, Data_zakonczenia_pracy);
-- leave cards (R_DNIA: kind of day off; EKWIWALENT 1 = hourly, IL_GODZ in minutes) and absences
CREATE TABLE KART_URL(X_I INTEGER PRIMARY KEY, X_I_HISTORII, X_IZastepca, R_DNIA, OD, DO, IL_DNI, IL_GODZ,
 EKWIWALENT DEFAULT 0, ODGODZ, DOGODZ, STATUS DEFAULT 0, L DEFAULT 0);
CREATE TABLE OKRESHIS(X_I INTEGER PRIMARY KEY, X_IHistoria, Rodzaj_nieobecnosci, OD, DO, STATUS DEFAULT 0);
-- work cards: DNI holds "kind/minutes" for days 1..31 (kind 1 holiday, 2 day off, 3 work day)
CREATE TABLE KARTAPR(X_I INTEGER PRIMARY KEY, X_IPracownik, ROK, MIESIAC, DNI);
CREATE TABLE HARMON(X_I INTEGER PRIMARY KEY, X_I_KARTY, DZIEN, GWE, GWY);
CREATE TABLE KALENDARZ(X_I INTEGER PRIMARY KEY, Nazwa, Norma);
CREATE TABLE SWIETA(Data PRIMARY KEY);
CREATE TABLE PARAMETRY(Nazwa PRIMARY KEY, Wartosc);
CREATE TABLE LISTA(X_I INTEGER PRIMARY KEY, Numer, X_IDefList, Od, Do, Data_wyplaty_PIT, Data_wyplaty_ZUS);
CREATE TABLE NPOZLIST(X_I INTEGER PRIMARY KEY, X_ILista, X_IPracownik);
CREATE TABLE POZLSKL(X_I INTEGER PRIMARY KEY, X_I_POZL, X_I_SKL, WW);
CREATE TABLE POZLSYS(X_I INTEGER PRIMARY KEY, X_I_POZL, X_I_SYS, WW);
INSERT INTO KALENDARZ VALUES (1, 'Podstawowy', 480), (2, 'Pół etatu', 240);
INSERT INTO SWIETA VALUES ('2024-01-01'), ('2024-01-06'), ('2024-04-01'), ('2024-05-01'), ('2024-05-03'),
 ('2024-05-30'), ('2024-08-15'), ('2024-11-01'), ('2024-11-11'), ('2024-12-25'), ('2024-12-26'),
 ('2025-01-01'), ('2025-01-06'), ('2025-04-21'), ('2025-05-01'), ('2025-05-03'), ('2025-06-19'),
 ('2025-08-15'), ('2025-11-01'), ('2025-11-11'), ('2025-12-25'), ('2025-12-26'),
 ('2026-01-01'), ('2026-01-06'), ('2026-04-06'), ('2026-05-01'), ('2026-06-04'), ('2026-12-25');
