-- Stand-in for the HR system's SQL Server databases: seed of the SQLite file (SQLite dialect).
-- A schema-qualified name is one identifier: "KD.X", "SSCommon.X", "HM.X", "dbo.X"; the second
-- database's Kadry.dbo.X is "Kadry.X". Declared types are SQL Server's: the endpoint sends them.
-- Text compares case-insensitively (NOCASE is replaced by the endpoint). Datetimes are text
-- 'YYYY-MM-DD HH:MM:SS.fff', GUIDs lowercase text. DbHelper's own objects are not seeded.

-- ============================================================ catalog
CREATE VIEW "INFORMATION_SCHEMA.TABLES" AS
  SELECT 'KIP' AS TABLE_CATALOG, substr(name, 1, instr(name, '.') - 1) COLLATE NOCASE AS TABLE_SCHEMA,
         substr(name, instr(name, '.') + 1) COLLATE NOCASE AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE
  FROM sqlite_master WHERE type = 'table' AND instr(name, '.') > 0;
CREATE VIEW "INFORMATION_SCHEMA.VIEWS" AS
  SELECT 'KIP' AS TABLE_CATALOG, substr(name, 1, instr(name, '.') - 1) COLLATE NOCASE AS TABLE_SCHEMA,
         substr(name, instr(name, '.') + 1) COLLATE NOCASE AS TABLE_NAME
  FROM sqlite_master WHERE type = 'view' AND instr(name, '.') > 0;
CREATE VIEW "sys.triggers" AS
  SELECT substr(name, instr(name, '.') + 1) COLLATE NOCASE AS name, tbl_name AS parent_name, 0 AS is_disabled
  FROM sqlite_master WHERE type = 'trigger';

-- ============================================================ KD: employees, components, HR values
CREATE TABLE "KD.PRACOWNICY" (id int PRIMARY KEY, idCore int, znaczniki int, imie nvarchar(50) COLLATE NOCASE,
  nazwisko nvarchar(100) COLLATE NOCASE, kdstruct int);
INSERT INTO "KD.PRACOWNICY" VALUES (1, 101, 0, 'Jan', 'Kowalski', 1), (2, 102, 0, 'Anna', 'Wiśniewska', 2),
  (3, 103, 0, 'Łukasz', 'Zieliński', 3), (4, 104, 16384, 'Piotr', 'Lewandowski', 4);
CREATE VIEW "KD.VV_PRACOWNICY" AS SELECT id, id AS idpracownika, znaczniki, imie, nazwisko FROM "KD.PRACOWNICY";

CREATE TABLE "KD.SKLADNIKI" (id int PRIMARY KEY, nazwa nvarchar(100) COLLATE NOCASE, opis nvarchar(255) COLLATE NOCASE,
  id_slownik int, nazwa_do_druku nvarchar(100) COLLATE NOCASE, znaczniki int DEFAULT 0, znaczniki2 int DEFAULT 0, znaczniki5 int DEFAULT 0);
INSERT INTO "KD.SKLADNIKI" (id, nazwa, opis, id_slownik, nazwa_do_druku, znaczniki, znaczniki2, znaczniki5) VALUES
  (1, 'Login (e-Pracownik)', 'Login do portalu', NULL, 'Login', 0, 0, 0),
  (2, 'Login AD (e-Pracownik)', 'Login domenowy', NULL, 'Login AD', 0, 0, 0),
  (3, 'Dział (e-Pracownik)', 'Dział w portalu', 1, 'Dział', 0, 0, 0),
  (4, 'Kierownik (e-Pracownik)', 'Przełożony', 2, 'Kierownik', 0, 0, 0),
  (5, 'Email (e-Pracownik)', 'Adres do powiadomień', NULL, 'Email', 0, 0, 0),
  (6, 'Zastępca (e-Pracownik)', NULL, 2, 'Zastępca', 0, 0, 0),
  (7, 'Zastępca aktywny (e-Pracownik)', NULL, 2, NULL, 0, 0, 0),
  (8, 'PESEL', 'Numer PESEL', NULL, 'PESEL', 0, 0, 0),
  (9, 'Telefon komórkowy', NULL, NULL, 'Telefon', 0, 0, 0),
  (10, 'E-mail pracownika', 'Służbowy adres e-mail', NULL, 'E-mail', 0, 0, 0),
  (11, 'Dział', 'Dział zatrudnienia', 1, 'Dział', 0, 0, 0),
  (12, 'Umowa zlecenia', NULL, NULL, 'Umowa zlecenia', 0, 0, 0),
  (13, 'Rozliczenie umowy zlecenia', NULL, NULL, 'Rozliczenie UZ', 0, 0, 0),
  (14, 'Stanowisko', 'Stanowisko pracy', 3, 'Stanowisko', 0, 0, 0),
  (20, 'Płaca zasadnicza', 'Wynagrodzenie zasadnicze', NULL, 'Płaca zas.', 0, 0, 0),
  (21, 'Premia uznaniowa', NULL, NULL, 'Premia', 0, 1, 0),
  (22, 'Potrącenie za szkody', NULL, NULL, 'Potrącenie', 4, 0, 0),
  (23, 'Dodatek stażowy', NULL, NULL, 'Dod. stażowy', 0, 0, 1024),
  (30, 'Liczba godzin UCP', NULL, NULL, 'Godziny UCP', 0, 0, 0),
  (31, 'Stawka godzinowa UCP', NULL, NULL, 'Stawka UCP', 0, 0, 0),
  (13575, 'Rozliczenie UCP', 'Parametry rozliczenia UCP', NULL, 'Rozliczenie UCP', 0, 0, 0);

CREATE TABLE "KD.HRV_ROWS" (id int PRIMARY KEY, definition_id int, employee_id int, begin_date datetime, end_date datetime,
  last_change datetime, event_id int);
INSERT INTO "KD.HRV_ROWS" VALUES
  (101, 1, 1, '2020-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (108, 8, 1, '2020-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (109, 9, 1, '2020-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (110, 10, 1, '2022-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-20 14:00:00.000', NULL),
  (111, 11, 1, '2020-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (114, 14, 1, '2020-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (199, 10, 1, '2020-01-01 00:00:00.000', '2021-12-31 00:00:00.000', '2021-12-31 10:00:00.000', NULL),
  (201, 1, 2, '2021-03-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (208, 8, 2, '2021-03-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (209, 9, 2, '2021-03-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (210, 10, 2, '2021-03-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-12-01 08:30:00.000', NULL),
  (211, 11, 2, '2021-03-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (214, 14, 2, '2021-03-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (301, 1, 3, '2023-06-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (308, 8, 3, '2023-06-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (310, 10, 3, '2023-06-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (311, 11, 3, '2023-06-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL),
  (312, 12, 3, '2026-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-01-02 10:00:00.000', 9001),
  (313, 13, 3, '2026-11-30 00:00:00.000', '2026-11-30 00:00:00.000', '2026-12-01 10:00:00.000', 9002),
  (401, 1, 4, '2019-01-01 00:00:00.000', '2024-06-30 00:00:00.000', '2024-06-30 12:00:00.000', NULL);
CREATE TABLE "KD.HRV_ITEMS" (row_id int, employee_id int, definition_id int, strvalue nvarchar(255) COLLATE NOCASE, element int);
INSERT INTO "KD.HRV_ITEMS" VALUES
  (101, 1, 1, 'jkowalski', NULL), (108, 1, 8, '80010112345', NULL), (109, 1, 9, '+48 600 100 200', NULL),
  (110, 1, 10, 'jan.kowalski@firma.pl', NULL), (111, 1, 11, NULL, 201), (114, 1, 14, NULL, 222),
  (199, 1, 10, 'j.kowalski@stara-firma.pl', NULL),
  (201, 2, 1, 'awisniewska', NULL), (208, 2, 8, '85050554321', NULL), (209, 2, 9, '+48 600 300 400', NULL),
  (210, 2, 10, 'anna.wisniewska@firma.pl', NULL), (211, 2, 11, NULL, 202), (214, 2, 14, NULL, 221),
  (301, 3, 1, 'lzielinski', NULL), (308, 3, 8, '90121298765', NULL),
  (310, 3, 10, 'lukasz.zielinski@firma.pl', NULL), (311, 3, 11, NULL, 203),
  (312, 3, 12, 'UZ/1/2026', NULL), (313, 3, 13, '120', NULL), (401, 4, 1, 'plewandowski', NULL);

-- dictionaries and their elements
CREATE TABLE "KD.VV_SLOWNIKI" (id int, IdSlownika int, nazwa nvarchar(100) COLLATE NOCASE NOT NULL);
INSERT INTO "KD.VV_SLOWNIKI" VALUES (1, 1, 'Dział'), (2, 2, 'Pracownicy'), (3, 3, 'Stanowiska');
CREATE TABLE "KD.VV_ELEMENTY_SLOWNIKA" (id_elementu int, id_slownika int, wartosc nvarchar(255) COLLATE NOCASE NOT NULL, kolejnosc int);
INSERT INTO "KD.VV_ELEMENTY_SLOWNIKA" VALUES (201, 1, 'Kadry', 1), (202, 1, 'Księgowość', 2), (203, 1, 'Produkcja', 3),
  (211, 2, 'Kowalski Jan', 1), (212, 2, 'Wiśniewska Anna', 2), (213, 2, 'Zieliński Łukasz', 3),
  (221, 3, 'Specjalista', 1), (222, 3, 'Kierownik', 2);
CREATE TABLE "KD.DEPARTMENTS" (id int, nazwa nvarchar(100) COLLATE NOCASE, skrot nvarchar(20) COLLATE NOCASE);
INSERT INTO "KD.DEPARTMENTS" VALUES (201, 'Kadry', 'KAD'), (202, 'Księgowość', 'KSI'), (203, 'Produkcja', NULL);

-- templates (wzorce) assigned to employees
CREATE TABLE "KD.VV_WZORCE" (IdWzorca int, Nazwa nvarchar(100) COLLATE NOCASE);
INSERT INTO "KD.VV_WZORCE" VALUES (1, 'Biuro'), (2, 'Księgowi'), (3, 'Produkcja');
CREATE TABLE "KD.VV_PRZYPISANIA_KADROWE" (IdPracownika int, idWzorca int, DataOd datetime, DataDo datetime);
INSERT INTO "KD.VV_PRZYPISANIA_KADROWE" VALUES (1, 1, '2020-01-01 00:00:00.000', '2030-12-31 00:00:00.000'),
  (2, 1, '2021-03-01 00:00:00.000', '2030-12-31 00:00:00.000'), (2, 2, '2021-03-01 00:00:00.000', '2030-12-31 00:00:00.000'),
  (3, 3, '2023-06-01 00:00:00.000', '2030-12-31 00:00:00.000'), (3, 1, '2020-01-01 00:00:00.000', '2022-12-31 00:00:00.000');

-- access groups with supervisors and substitutes
CREATE TABLE "KD.EMPLOYEES_GROUP_AM" (id int, imie nvarchar(50) COLLATE NOCASE NOT NULL, nazwisko nvarchar(100) COLLATE NOCASE NOT NULL,
  id_erp_grupy int, nazwa nvarchar(100) COLLATE NOCASE, data_od datetime, data_do datetime, guid nvarchar(40) COLLATE NOCASE,
  status nvarchar(1) COLLATE NOCASE, weryfikacja int);
INSERT INTO "KD.EMPLOYEES_GROUP_AM" VALUES
  (1, 'Jan', 'Kowalski', 201, 'Kadry', '2020-01-01 00:00:00.000', '2030-12-31 00:00:00.000', 'e3f1a2b4-0001-4c5d-8e6f-000000001001', 'T', 1),
  (2, 'Anna', 'Wiśniewska', 202, 'Księgowość', '2021-03-01 00:00:00.000', '2030-12-31 00:00:00.000', 'e3f1a2b4-0001-4c5d-8e6f-000000001002', 'T', 1),
  (3, 'Łukasz', 'Zieliński', 203, 'Produkcja', '2023-06-01 00:00:00.000', '2030-12-31 00:00:00.000', 'e3f1a2b4-0001-4c5d-8e6f-000000001003', 'N', 0),
  (4, 'Piotr', 'Lewandowski', 203, 'Produkcja', '2019-01-01 00:00:00.000', '2024-06-30 00:00:00.000', 'e3f1a2b4-0001-4c5d-8e6f-000000001004', 'N', 1);
CREATE TABLE "KD.SUPERVISORS_AM" (id int, grupa int, data_od datetime, data_do datetime);
INSERT INTO "KD.SUPERVISORS_AM" VALUES (1, 201, '2020-01-01 00:00:00.000', NULL), (1, 202, '2021-03-01 00:00:00.000', NULL),
  (2, 203, '2023-06-01 00:00:00.000', '2030-12-31 00:00:00.000'), (4, 203, '2019-01-01 00:00:00.000', '2023-05-31 00:00:00.000');
CREATE TABLE "KD.SUBSTITUTES_AM" (id int, grupa int, data_od datetime, data_do datetime);
INSERT INTO "KD.SUBSTITUTES_AM" VALUES (2, 201, '2021-03-01 00:00:00.000', NULL), (3, 202, '2023-06-01 00:00:00.000', NULL),
  (1, 203, '2023-06-01 00:00:00.000', NULL);

-- ============================================================ KD: events
CREATE TABLE "KD.DEF_ZDARZEN" (id int, nazwa nvarchar(100) COLLATE NOCASE NOT NULL, opis nvarchar(255) COLLATE NOCASE, skrot nvarchar(20) COLLATE NOCASE);
INSERT INTO "KD.DEF_ZDARZEN" VALUES (1, 'Urlop wypoczynkowy', 'Urlop wypoczynkowy roczny', 'UW'), (2, 'Zwolnienie lekarskie', 'Niezdolność do pracy', 'ZL'),
  (3, 'Delegacja', NULL, NULL), (4, 'Urlop na żądanie', '', 'UŻ'), (5, 'Praca zdalna', 'Praca poza biurem', 'PZ');
CREATE TABLE "KD.KONFLIKTY" (event1 int, event2 int);
INSERT INTO "KD.KONFLIKTY" VALUES (1, 2), (1, 4), (2, 3), (5, 2);
-- INST_ZDARZEN: czas_poc, czas_kon are hours*256+minutes (as in SCH_CZAS).
CREATE TABLE "KD.INST_ZDARZEN" (id int, zdarzenie int, kalendarz int, data_poc datetime, data_kon datetime,
  Guid uniqueidentifier COLLATE NOCASE, czas_poc smallint, czas_kon smallint, ukryte int, czas_utw datetime);
INSERT INTO "KD.INST_ZDARZEN" VALUES
  (1, 1, 1, '2026-12-21 00:00:00.000', '2026-12-23 00:00:00.000', '5f1c2d3e-0001-4b7a-9c11-00000000a001', 0, 0, NULL, '2026-12-01 10:00:00.000'),
  (2, 2, 2, '2026-12-07 00:00:00.000', '2026-12-11 00:00:00.000', '5f1c2d3e-0002-4b7a-9c11-00000000a002', 0, 0, NULL, '2026-12-07 08:00:00.000'),
  (3, 3, 3, '2027-01-12 00:00:00.000', '2027-01-12 00:00:00.000', '5f1c2d3e-0003-4b7a-9c11-00000000a003', 2048, 4096, NULL, '2026-12-10 12:30:00.000'),
  (4, 1, 3, '2026-11-02 00:00:00.000', '2026-11-06 00:00:00.000', '5f1c2d3e-0004-4b7a-9c11-00000000a004', 0, 0, NULL, '2026-10-15 09:00:00.000'),
  (5, 4, 1, '2026-12-15 00:00:00.000', '2026-12-15 00:00:00.000', '5f1c2d3e-0005-4b7a-9c11-00000000a005', 0, 0, 1, '2026-12-02 07:45:00.000'),
  (6, 5, 2, '2026-12-28 00:00:00.000', '2027-01-08 00:00:00.000', '5f1c2d3e-0006-4b7a-9c11-00000000a006', 2304, 4352, NULL, '2026-12-12 16:20:00.000');
-- Events created through the SDK must be found by GUID: a view over INST_ZDARZEN.
CREATE VIEW "KD.VV_ZDARZENIA" AS SELECT id AS IdZdarzenia, Guid AS GuidZdarzenia FROM "KD.INST_ZDARZEN";

-- ============================================================ KD: work-time patterns
-- SCH_CZAS: typ 1 a day (one shift poc-kon: hours*256+minutes, kon < poc ends next day, 0-0 a day off; rodzaj = work-time
-- type), typ 0 a cycle of LISTY positions, typ -1 one day's own hours (LISTY positions); named rows are the patterns.
-- czas_utw here and in INST_SCH_CZAS: local time as the number yyyyMMddHHmmss.
CREATE TABLE "KD.RODZAJE_CZASU" (id int, nazwa nvarchar(100) COLLATE NOCASE);
INSERT INTO "KD.RODZAJE_CZASU" VALUES (1, 'Czas pracy'), (2, 'Nadgodziny'), (3, 'Praca zdalna');
CREATE TABLE "KD.SCH_CZAS" (id int, typ int, poc smallint, kon smallint, nazwa nvarchar(100) COLLATE NOCASE, rodzaj int,
  czas_utw bigint);
INSERT INTO "KD.SCH_CZAS" VALUES (1, 1, 2048, 4096, 'Dzień roboczy 8 godz.', 1, 20251201000000),
  (2, 1, 1536, 3584, 'Zmiana I', 1, 20251201000000), (3, 1, 5632, 1536, 'Zmiana nocna', 1, 20261201000000),
  (4, 1, 0, 0, 'Dzień wolny', 1, 20251201000000), (10, 0, 0, 0, 'Tydzień pięciodniowy', NULL, 20251201000000),
  (11, 0, 0, 0, 'Zmiany na przemian', NULL, 20261201000000),
  (20, -1, 0, 0, NULL, NULL, 20261211120000), (21, 1, 1792, 2816, NULL, 1, 20261211120000), (22, 1, 3072, 4126, NULL, 3, 20261211120000),
  (23, -1, 0, 0, NULL, NULL, 20261212150000), (24, 1, 5632, 1536, NULL, 2, 20261212150000);
CREATE TABLE "KD.LISTY" (id_owner int, id_elem int, position int);
INSERT INTO "KD.LISTY" VALUES (10, 1, 1), (10, 1, 2), (10, 1, 3), (10, 1, 4), (10, 1, 5), (10, 4, 6), (10, 4, 7),
  (11, 2, 1), (11, 3, 2), (20, 21, 1), (20, 22, 2), (23, 24, 1);
-- kalendarz: employee id, a KWP_ITEMS template (500) or 0 (everyone); offset (weekday << 8) | (7 - weekday), 262 Monday,
-- 0 the first day of the period. A day's own hours (typ -1) stand above the day's other rows. Employee 2's pattern 11
-- stands twice (the older one redundant).
CREATE TABLE "KD.INST_SCH_CZAS" (wzorzec int, kalendarz int, priorytet int, data_utw datetime, offset smallint,
  data_poc datetime, data_kon datetime, czas_utw bigint);
INSERT INTO "KD.INST_SCH_CZAS" VALUES
  (10, 0, 0, '2025-12-20 00:00:00.000', 0, '2026-01-05 00:00:00.000', '2030-12-31 00:00:00.000', 20251220000000),
  (1, 1, 10, '2026-11-25 00:00:00.000', 0, '2026-01-01 00:00:00.000', '2030-12-31 00:00:00.000', 20261125000000),
  (11, 500, 5, '2026-12-01 00:00:00.000', 0, '2026-12-01 00:00:00.000', '2027-03-31 00:00:00.000', 20261201000000),
  (11, 2, 5, '2026-12-09 08:00:00.000', 262, '2026-12-06 00:00:00.000', '2027-01-31 00:00:00.000', 20261209080000),
  (11, 2, 5, '2026-12-10 09:30:00.000', 262, '2026-12-06 00:00:00.000', '2027-01-31 00:00:00.000', 20261210093000),
  (20, 1, 11, '2026-12-11 12:00:00.000', 0, '2026-12-16 00:00:00.000', '2026-12-16 00:00:00.000', 20261211120000),
  (23, 2, 6, '2026-12-12 15:00:00.000', 0, '2026-12-18 00:00:00.000', '2026-12-18 00:00:00.000', 20261212150000);
CREATE TABLE "KD.KWP_ITEMS" (wzorzec int, pracownik int, data_poc datetime, data_kon datetime);
INSERT INTO "KD.KWP_ITEMS" VALUES (500, 3, '2026-01-01 00:00:00.000', '2030-12-31 00:00:00.000');

-- ============================================================ KD: payroll (periods, components, values)
CREATE TABLE "KD.OKRESY" (id int, nazwa nvarchar(100) COLLATE NOCASE NOT NULL, okresBazowy datetime NOT NULL, okresPodDoch datetime NOT NULL,
  okresZUS datetime NOT NULL, korygowany int, znaczniki int, data_od datetime, data_do datetime);
INSERT INTO "KD.OKRESY" VALUES
  (1, 'Październik 2026', '2026-10-01 00:00:00.000', '2026-10-01 00:00:00.000', '2026-10-01 00:00:00.000', NULL, 21, '2026-10-01 00:00:00.000', '2026-11-01 00:00:00.000'),
  (2, 'Listopad 2026', '2026-11-01 00:00:00.000', '2026-11-01 00:00:00.000', '2026-11-01 00:00:00.000', NULL, 21, '2026-11-01 00:00:00.000', '2026-12-01 00:00:00.000'),
  (3, 'Korekta października 2026', '2026-10-01 00:00:00.000', '2026-11-01 00:00:00.000', '2026-10-01 00:00:00.000', 1, 53, '2026-10-01 00:00:00.000', '2026-11-01 00:00:00.000'),
  (4, 'Lista dodatkowa 2026', '2026-11-01 00:00:00.000', '2026-11-01 00:00:00.000', '2026-11-01 00:00:00.000', NULL, 7, '2026-11-01 00:00:00.000', '2026-12-01 00:00:00.000');
CREATE TABLE "KD.GRUPY" (id int, id_parent int, nazwa nvarchar(100) COLLATE NOCASE);
INSERT INTO "KD.GRUPY" VALUES (50, 40, 'Składniki do portalu'), (51, 41, 'Inne');
CREATE TABLE "KD.ZESTAWY" (id_zestawu int, element int);
INSERT INTO "KD.ZESTAWY" VALUES (50, 20), (50, 21), (50, 22), (50, 23), (51, 30);
CREATE TABLE "KD.WARTOSCI_SKL" (id_pracownika int, id_skladnika int, okres int, wartosc float, znaczniki int);
INSERT INTO "KD.WARTOSCI_SKL" VALUES (1, 20, 1, 6500.0, 0), (2, 20, 1, 5200.5, 0), (3, 20, 1, 4800.0, 0),
  (1, 20, 2, 6500.0, 0), (2, 20, 2, 5200.5, 0), (3, 20, 2, 4800.0, 0), (1, 21, 2, 750.25, 4), (2, 21, 2, 300.0, 0),
  (2, 22, 2, 150.0, 0), (3, 23, 2, 0.0, 0), (1, 23, 2, 240.0, 0), (3, 20, 3, 200.0, 0), (1, 20, 4, 1000.0, 0), (1, 30, 2, 12.0, 0);
CREATE TABLE "KD.PARAM_FORM" (id_parametru int, id_skladnika int, typ_formuly int, nr_parametru int);
INSERT INTO "KD.PARAM_FORM" VALUES (31, 13575, 1, 2), (30, 13575, 1, 1), (20, 13575, 2, 1);
CREATE TABLE "KD.GUIDS" (item int, type int, guid uniqueidentifier COLLATE NOCASE);
INSERT INTO "KD.GUIDS" VALUES (9001, 3, '7a4e9b10-3c2d-4e5f-8a9b-0000000c9001'), (9002, 2, '7a4e9b10-3c2d-4e5f-8a9b-0000000c9002');

-- piece-work payroll kind (tasks, their payroll values and registrations)
CREATE TABLE "KD.StanZlecenia" (id int, czas_rozp datetime, czas_zak datetime, operacja int, wzorzec nvarchar(100) COLLATE NOCASE, czas_zmiany datetime);
INSERT INTO "KD.StanZlecenia" VALUES
  (1, '2026-12-01 08:00:00.000', '2026-12-01 12:00:00.000', 1, 'Montaż', '2026-12-01 12:05:00.000'),
  (2, '2026-12-02 08:00:00.000', '2026-12-02 16:00:00.000', 2, 'Pakowanie', '2026-12-02 16:10:00.000'),
  (3, '2026-12-03 06:00:00.000', '2026-12-03 14:00:00.000', 1, 'Montaż', '2026-12-03 14:02:00.000'),
  (4, '2026-11-20 06:00:00.000', '2026-11-20 14:00:00.000', 3, 'Kontrola jakości', '2026-11-20 14:30:00.000');
CREATE TABLE "KD.ZlecLisPlace" (id_stanZlecenia int, id_normy nvarchar(50) COLLATE NOCASE, ilosc float, data_mod datetime, czy_niji bit NOT NULL);
INSERT INTO "KD.ZlecLisPlace" VALUES (1, 'N-01', 12.5, '2026-12-01 12:10:00.000', 0), (2, 'N-02', 40.0, '2026-12-02 16:20:00.000', 1),
  (3, 'N-01', 20.0, '2026-12-03 14:05:00.000', 0), (4, 'N-03', 8.0, '2026-11-20 14:40:00.000', 0);
CREATE TABLE "KD.StanRejestratora" (id_czas_zlec int, czas float, czas_poc datetime, czas_kon datetime, data_mod datetime, operacja int,
  id_placowki int, id_normy_rob int, ilosc_do_rozl float);
INSERT INTO "KD.StanRejestratora" VALUES
  (1, 4.0, '2026-12-01 08:00:00.000', '2026-12-01 12:00:00.000', '2026-12-01 12:10:00.000', 1, 1, 11, 12.5),
  (2, 8.0, '2026-12-02 08:00:00.000', '2026-12-02 16:00:00.000', '2026-12-02 16:20:00.000', 2, 1, 12, 40.0),
  (3, 7.5, '2026-12-03 06:00:00.000', '2026-12-03 13:30:00.000', '2026-12-03 14:05:00.000', 1, 2, 11, 20.0);
-- time-sheet payroll kind: one table per SynchronizationTemplates item
CREATE TABLE "KD.LS_SYNCHROT" (pracownik int, wzorzec nvarchar(100) COLLATE NOCASE, data datetime, dzien int, normaSymbol nvarchar(50) COLLATE NOCASE,
  skladnikSymbol nvarchar(50) COLLATE NOCASE, czas float, ilosc float, jedn nvarchar(10) COLLATE NOCASE, niji int, data_mod datetime, usun int);
INSERT INTO "KD.LS_SYNCHROT" VALUES
  (1, 'Biuro', '2026-12-01 00:00:00.000', 1, 'NB-1', 'GODZ', 8.0, 8.0, 'h', 0, '2026-12-02 07:00:00.000', 0),
  (2, 'Biuro', '2026-12-01 00:00:00.000', 1, 'NB-1', 'GODZ', 6.5, 6.5, 'h', 0, '2026-12-02 07:00:00.000', 0),
  (3, 'Produkcja', '2026-12-02 00:00:00.000', 2, 'NP-4', 'SZT', 7.0, 120.0, 'szt', 1, '2026-12-03 07:00:00.000', 0),
  (3, 'Produkcja', '2026-12-03 00:00:00.000', 3, 'NP-4', 'SZT', 7.0, 95.0, 'szt', 0, '2026-12-04 07:00:00.000', 1);

-- production orders (order dictionary)
CREATE TABLE "KD.WZORCE" (id int, nazwa nvarchar(100) COLLATE NOCASE);
INSERT INTO "KD.WZORCE" VALUES (1, 'Zlecenie kapitałowe'), (2, 'Zlecenie serwisowe');
CREATE TABLE "KD.ARTYKULY" (id int, nazwa nvarchar(100) COLLATE NOCASE);
INSERT INTO "KD.ARTYKULY" VALUES (1, 'Stół dębowy'), (2, 'Krzesło bukowe');
CREATE TABLE "KD.STAN_ZL" (id int, status_main int, numer nvarchar(50) COLLATE NOCASE, nazwa nvarchar(100) COLLATE NOCASE,
  opis nvarchar(255) COLLATE NOCASE, data_mod datetime, wzorzec int, artykul int);
INSERT INTO "KD.STAN_ZL" VALUES (1, 1, 'ZL/1/2026', 'Stoły dla biura', 'Partia 20 szt.', '2026-11-05 10:00:00.000', 1, 1),
  (2, 3, 'ZL/2/2026', 'Krzesła', '', '2026-11-18 12:00:00.000', 1, 2), (3, 99, 'ZL/3/2026', 'Naprawa', NULL, '2026-10-01 08:00:00.000', 2, NULL);

-- ============================================================ SSCommon
CREATE TABLE "SSCommon.STPersons" (Guid uniqueidentifier COLLATE NOCASE, Surname nvarchar(100) COLLATE NOCASE, Firstname nvarchar(50) COLLATE NOCASE,
  SecondName nvarchar(50) COLLATE NOCASE, BirthDate datetime);
INSERT INTO "SSCommon.STPersons" VALUES ('0b6d1a52-0101-4c3e-8f20-000000000101', 'Kowalski', 'Jan', 'Maria', '1980-01-01 00:00:00.000'),
  ('0b6d1a52-0102-4c3e-8f20-000000000102', 'Wiśniewska', 'Anna', NULL, '1985-05-05 00:00:00.000'),
  ('0b6d1a52-0103-4c3e-8f20-000000000103', 'Zieliński', 'Łukasz', 'Paweł', '1990-12-12 00:00:00.000'),
  ('0b6d1a52-0104-4c3e-8f20-000000000104', 'Lewandowski', 'Piotr', NULL, '1975-03-15 00:00:00.000');
CREATE TABLE "SSCommon.STElements" (ElementId int, Guid uniqueidentifier COLLATE NOCASE, Title nvarchar(100) COLLATE NOCASE,
  Shortcut nvarchar(50) COLLATE NOCASE NOT NULL);
INSERT INTO "SSCommon.STElements" VALUES (201, 'c1e2a3b4-0201-4d5e-9f60-000000000201', 'Kadry', 'KAD'),
  (202, 'c1e2a3b4-0202-4d5e-9f60-000000000202', 'Księgowość', 'KSI'), (203, 'c1e2a3b4-0203-4d5e-9f60-000000000203', 'Produkcja', 'PRD'),
  (211, 'c1e2a3b4-0211-4d5e-9f60-000000000211', 'Kowalski Jan', 'JK'), (212, 'c1e2a3b4-0212-4d5e-9f60-000000000212', 'Wiśniewska Anna', 'AW'),
  (213, 'c1e2a3b4-0213-4d5e-9f60-000000000213', 'Zieliński Łukasz', 'ŁZ'), (221, 'c1e2a3b4-0221-4d5e-9f60-000000000221', 'Specjalista', 'SPEC'),
  (222, 'c1e2a3b4-0222-4d5e-9f60-000000000222', 'Kierownik', 'KIER');
CREATE TABLE "SSCommon.STEmployees" (Id int, PersonGuid uniqueidentifier COLLATE NOCASE, MainElement uniqueidentifier COLLATE NOCASE);
INSERT INTO "SSCommon.STEmployees" VALUES (101, '0b6d1a52-0101-4c3e-8f20-000000000101', 'c1e2a3b4-0211-4d5e-9f60-000000000211'),
  (102, '0b6d1a52-0102-4c3e-8f20-000000000102', 'c1e2a3b4-0212-4d5e-9f60-000000000212'),
  (103, '0b6d1a52-0103-4c3e-8f20-000000000103', 'c1e2a3b4-0213-4d5e-9f60-000000000213'),
  (104, '0b6d1a52-0104-4c3e-8f20-000000000104', NULL);

-- ============================================================ HM (the trade system)
CREATE TABLE "HM.LEZlecenia_Zlecenie" (id int, numerFK nvarchar(50) COLLATE NOCASE, numerStatusu int, dataWprowadzenia datetime);
INSERT INTO "HM.LEZlecenia_Zlecenie" VALUES (1, 'ZP/1/2026', 2, '2026-01-15 09:30:00.000'), (2, 'ZP/2/2026', 3, '2026-03-10 00:00:00.000'),
  (3, 'ZP/3/2026', 14, '2026-04-01 00:00:00.000'), (4, NULL, 2, '2026-04-02 00:00:00.000'), (5, 'ZP/5/2026', 1, '2026-05-05 00:00:00.000'),
  (6, 'ZP/6/2026', 5, '2026-06-30 00:00:00.000'), (7, 'ZP/7/2026', 17, '2026-07-01 00:00:00.000'), (8, 'ZP/8/2026', 4, '2026-11-20 13:15:00.000');

-- ============================================================ Kadry (second database, schema dbo)
CREATE TABLE "Kadry.dss_struktd" (id int, nazwa nvarchar(100) COLLATE NOCASE, id_stnad nvarchar(20) COLLATE NOCASE, opis nvarchar(255) COLLATE NOCASE, id_przell int);
INSERT INTO "Kadry.dss_struktd" VALUES (1, 'Zarząd', NULL, 'Zarząd spółki', NULL), (2, 'Dział kadr', '1', NULL, 1), (3, 'Dział produkcji', '1', 'Hala A', NULL);
CREATE TABLE "Kadry.dss_slodp" (id_parent int, stanowisko int, przelozony int, data_od datetime, data_do datetime);
INSERT INTO "Kadry.dss_slodp" VALUES (2, 11, 2, '2020-01-01 00:00:00.000', NULL), (2, 12, 0, '2021-03-01 00:00:00.000', NULL), (3, 13, 0, '2023-06-01 00:00:00.000', NULL);
CREATE TABLE "Kadry.def_stanowisk" (id int, nazwa nvarchar(100) COLLATE NOCASE);
INSERT INTO "Kadry.def_stanowisk" VALUES (11, 'Kierownik kadr'), (12, 'Specjalista ds. płac'), (13, 'Monter');
CREATE TABLE "Kadry.prc_pracow" (stanowisko_id int, prc_dane_id int, pracownik int, weryfikacja int, status_prac nvarchar(1) COLLATE NOCASE);
INSERT INTO "Kadry.prc_pracow" VALUES (11, 501, 1, NULL, 'T'), (12, 502, 2, NULL, 'T'), (13, 503, 3, NULL, 'T');
CREATE TABLE "Kadry.prc_dane" (id int, kdstruct int, pesel nvarchar(11) COLLATE NOCASE);
INSERT INTO "Kadry.prc_dane" VALUES (501, 1, '80010112345'), (502, 2, '85050554321'), (503, 3, '90121298765');
CREATE TABLE "Kadry.prc_umowy" (pracownik int, typ_pz nvarchar(20) COLLATE NOCASE, email nvarchar(100) COLLATE NOCASE, Guid nvarchar(40) COLLATE NOCASE,
  data_od datetime, data_do datetime);
INSERT INTO "Kadry.prc_umowy" VALUES (1, 'UoP', 'jan.kowalski@firma.pl', 'e3f1a2b4-0001-4c5d-8e6f-000000000501', '2020-01-01 00:00:00.000', NULL),
  (2, 'UoP', 'anna.wisniewska@firma.pl', 'e3f1a2b4-0002-4c5d-8e6f-000000000502', '2021-03-01 00:00:00.000', '2030-12-31 00:00:00.000'),
  (3, 'UZ', NULL, 'e3f1a2b4-0003-4c5d-8e6f-000000000503', '2023-06-01 00:00:00.000', NULL);
CREATE TABLE "Kadry.def_operator" (id int, identyfikator nvarchar(50) COLLATE NOCASE, data_od datetime, data_do datetime);
INSERT INTO "Kadry.def_operator" VALUES (1, 'ADMIN', '2020-01-01 00:00:00.000', NULL), (2, 'KADRY', '2021-03-01 00:00:00.000', NULL);
CREATE TABLE "Kadry.dss_tree_filtr_dane" (pracownik int, symbol_filtr nvarchar(50) COLLATE NOCASE, data_od datetime, data_do datetime);
INSERT INTO "Kadry.dss_tree_filtr_dane" VALUES (1, 'BIURO', '2020-01-01 00:00:00.000', NULL), (2, 'BIURO', '2021-03-01 00:00:00.000', NULL);
CREATE TABLE "Kadry.dss_tree_filtr" (uprawnienia nvarchar(50) COLLATE NOCASE, symbol_filtr nvarchar(50) COLLATE NOCASE);
INSERT INTO "Kadry.dss_tree_filtr" VALUES ('ADMIN', 'BIURO'), ('KADRY', 'BIURO');

-- ============================================================ HR SDK stand-in (stubs/HRSdk)
-- The firm that OpenFirm opens; KDApp.SerialNumber is its numer_seryjny.
CREATE TABLE "KD.FIRMA" (id int, nazwa nvarchar(100) COLLATE NOCASE, numer_seryjny nvarchar(50) COLLATE NOCASE);
INSERT INTO "KD.FIRMA" VALUES (1, 'Firma Przykładowa Sp. z o.o.', 'KIP-2026-000123');
-- Elements: typ = MxKdTypElementu (0/7 grouped, 6 attribute of a group), typ_parametru = MxKdTypParametruElementu
-- (0 text, 1 date yyyy-MM-dd, 2 dictionary, 3 fraction), ukryty = hidden; a group's elements are its KD.PARAM_FORM rows
-- with typ_formuly 1 in nr_parametru order.
ALTER TABLE "KD.SKLADNIKI" ADD COLUMN typ int NOT NULL DEFAULT 5;
ALTER TABLE "KD.SKLADNIKI" ADD COLUMN typ_parametru int NOT NULL DEFAULT 0;
ALTER TABLE "KD.SKLADNIKI" ADD COLUMN ukryty int NOT NULL DEFAULT 0;
UPDATE "KD.SKLADNIKI" SET typ_parametru = 2 WHERE id_slownik IS NOT NULL;
UPDATE "KD.SKLADNIKI" SET typ = 1, typ_parametru = 3 WHERE id IN (20, 21);
UPDATE "KD.SKLADNIKI" SET typ = 3, typ_parametru = 3, ukryty = 1 WHERE id = 22;
UPDATE "KD.SKLADNIKI" SET typ = 4, typ_parametru = 3 WHERE id = 23;
UPDATE "KD.SKLADNIKI" SET typ = 6, typ_parametru = 3 WHERE id IN (30, 31);
UPDATE "KD.SKLADNIKI" SET typ = 7 WHERE id IN (13, 13575);
INSERT INTO "KD.SKLADNIKI" (id, nazwa, opis, id_slownik, nazwa_do_druku, typ, typ_parametru) VALUES
  (15, 'rozliczenie', 'Kwota rozliczenia umowy zlecenia', NULL, 'Kwota', 6, 3),
  (16, 'Przydział służbowy', 'Jednostka i uwagi', NULL, 'Przydział', 7, 0),
  (17, 'Jednostka', NULL, 1, 'Jednostka', 6, 2),
  (18, 'Uwagi', NULL, NULL, 'Uwagi', 6, 0),
  (19, 'Data badania okresowego', NULL, NULL, 'Badanie', 5, 1);
INSERT INTO "KD.PARAM_FORM" VALUES (15, 13, 1, 1), (17, 16, 1, 1), (18, 16, 1, 2);
-- HR values: a row (dana) of an element is its HRV_ROWS with one nr (NULL = 0), each row one period; HRV_ITEMS hold
-- the value (definition_id = the element, or the group's element; element = the dictionary element).
ALTER TABLE "KD.HRV_ROWS" ADD COLUMN nr int;
UPDATE "KD.HRV_ITEMS" SET definition_id = 15 WHERE row_id = 313;
INSERT INTO "KD.HRV_ROWS" (id, definition_id, employee_id, begin_date, end_date, last_change, event_id, nr) VALUES
  (119, 19, 1, '2025-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL, 0),
  (130, 16, 1, '2024-01-01 00:00:00.000', '9998-12-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL, 0),
  (320, 13575, 3, '2026-10-01 00:00:00.000', '2026-10-31 00:00:00.000', '2026-11-02 09:15:00.000', NULL, 0),
  (321, 13575, 3, '2026-11-01 00:00:00.000', '2026-11-30 00:00:00.000', '2026-12-01 10:00:00.000', NULL, 0);
INSERT INTO "KD.HRV_ITEMS" VALUES (119, 1, 19, '2027-01-15', NULL), (130, 1, 17, 'Kadry', 201), (130, 1, 18, 'Pokój 12', NULL),
  (320, 3, 30, '160', NULL), (320, 3, 31, '35.5', NULL), (321, 3, 30, '120', NULL), (321, 3, 31, '37', NULL);
