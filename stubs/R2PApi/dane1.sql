-- Stand-in seed: data of company 1 (Alfa, NIP 525-100-20-30) in the payroll program.
INSERT INTO DZIAL VALUES (1, 'Centrala'), (2, 'Oddział Kraków'), (3, 'Dział Kadr'), (4, 'Dział Produkcji'),
 (5, 'Zespół Spawalniczy'), (6, 'Brygada A'), (7, 'Dział Sprzedaży');
-- X_ID, branch, department, team: 1-2 branches, 3,4,7 departments, 5 team, 6 unit
INSERT INTO DRZEWO VALUES (1, 1, NULL, NULL, NULL), (2, 2, NULL, NULL, NULL), (3, 3, 1, NULL, NULL),
 (4, 4, 1, NULL, NULL), (5, 5, 1, 4, NULL), (6, 6, 1, 4, 5), (7, 7, 2, NULL, NULL);
INSERT INTO STANOW VALUES (1, 'Specjalista ds. kadr'), (2, 'Kierownik produkcji'), (3, 'Spawacz'),
 (4, 'Pakowacz'), (5, 'Grafik'), (6, 'Handlowiec');
INSERT INTO PRACOWN(X_I, Nazwisko, Imie, Identyfikator, login, NrKartyRCP, X_IOddzial, X_IDzial, X_IZespol,
 X_IJednostka, X_IPrzelozony, X_IPracownika, Shared) VALUES
 (1, 'Nowak', 'Anna', 'P001', 'anowak', 'RCP001', 1, 3, 0, 0, 0, 0, 0),
 (2, 'Kowalski', 'Jan', 'P002', 'jkowalski', 'RCP002', 1, 4, 0, 0, 1, 0, 0),
 (3, 'Wiśniewski', 'Piotr', 'P003', 'pwisniewski', 'RCP003', 1, 4, 5, 0, 2, 0, 0),
 (4, 'Wójcik', 'Katarzyna', 'P004', 'kwojcik', NULL, 1, 4, 5, 6, 3, 0, 0),
 (5, 'Lewandowski', 'Tomasz', 'P005', 'tlewandowski', NULL, 2, 7, 0, 0, 0, 0, 1),
 (6, 'Zielińska', 'Maria', 'P006', 'mzielinska', NULL, 2, 0, 0, 0, 0, 5, 0);
INSERT INTO DANEOS(X_I, X_IPracownik, PESEL, nip, Data_urodzenia, Drugie_imie, Nazwisko_rodowe, Plec,
 Miejsce_urodzenia, Imie_ojca, Imie_matki, Nazwisko_rodowe_matki) VALUES
 (1, 1, '85031412345', '1112223344', '1985-03-14', 'Maria', 'Nowak', 0, 'Warszawa', 'Jan', 'Ewa', 'Lis'),
 (2, 2, '78110254321', NULL, '1978-11-02', NULL, 'Kowalski', 1, 'Łódź', 'Adam', 'Zofia', 'Wrona'),
 (3, 3, '90062711111', NULL, '1990-06-27', 'Paweł', 'Wiśniewski', 1, 'Kraków', 'Marek', 'Irena', 'Sowa'),
 (4, 4, NULL, NULL, '1995-01-20', NULL, 'Wójcik', 0, 'Radom', NULL, NULL, NULL),
 (5, 5, '88090933333', NULL, '1988-09-09', NULL, 'Lewandowski', 1, 'Poznań', NULL, NULL, NULL),
 (6, 6, '70010144444', NULL, '1970-01-01', NULL, 'Zając', 0, 'Kielce', NULL, NULL, NULL);
INSERT INTO HISTORIA VALUES (11, 1, 'Podstawowy', 'anna.nowak@alfa.pl', '601100200'),
 (12, 2, 'Podstawowy', 'jan.kowalski@alfa.pl', '601100201'), (13, 3, 'Podstawowy', 'piotr.wisniewski@alfa.pl', NULL),
 (14, 4, 'Pół etatu', NULL, NULL), (15, 5, 'Podstawowy', 'tomasz.lewandowski@alfa.pl', '601100205'),
 (16, 6, 'Podstawowy', NULL, NULL);
INSERT INTO URZPRAC VALUES (1, 1, 1431), (2, 2, 1008), (3, 3, 1206), (4, 4, 1431), (5, 5, 3021), (6, 6, 1206);
INSERT INTO ADRESY(X_I, X_IPracownik, M_Ulica, M_Nr_domu, M_Kod_pocztowy, M_Miejscowosc, M_Wojewodztwo, M_Kraj) VALUES
 (1, 1, 'Polna', '5', '00-001', 'Warszawa', 6, 1), (2, 2, 'Leśna', '12', '90-001', 'Łódź', 4, 1),
 (3, 3, 'Długa', '7', '31-001', 'Kraków', 5, 1), (4, 4, 'Krótka', '1', '26-600', 'Radom', 6, 1),
 (5, 5, 'Rynek', '3', '61-001', 'Poznań', 14, 1), (6, 6, 'Zielona', '9', '25-001', 'Kielce', 12, 1);
INSERT INTO RACHUNKI VALUES (1, 1, 'Bank Pierwszy', '11102000000000000000000001'), (2, 2, 'Bank Drugi', '22103000000000000000000002'),
 (3, 3, 'Bank Pierwszy', '11102000000000000000000003'), (4, 4, NULL, NULL), (5, 5, NULL, NULL), (6, 6, NULL, NULL);
INSERT INTO UMPRACA(X_I, X_IPracownik, Numer, Od, OkresOd, OkresDo, Wymiar, Stanowisko, X_ISkl01, X_01Wyliczony,
 X_ISkl02, X_02Wyliczony) VALUES
 (1, 1, 'UP/1/2020', '2020-01-02', '2020-01-02', NULL, '1/1', 1, 1, 7500.0, 2, 500.0),
 (2, 2, 'UP/2/2019', '2019-03-01', '2019-03-01', NULL, '1/1', 2, 1, 9200.0, NULL, NULL),
 (3, 3, 'UP/3/2021', '2021-06-01', '2021-06-01', NULL, '1/1', 3, 3, 300.0, 1, 5600.0),
 (4, 6, 'UP/4/2018', '2018-01-01', '2018-01-01', '2023-06-30', '1/2', 1, 1, 3000.0, NULL, NULL);
INSERT INTO UMZLEC VALUES (21, 4, 'UZ/1/2024', 'Pakowanie towaru', 3200.0, '2024-01-10', '2024-01-15', NULL);
INSERT INTO UMDZIELO VALUES (31, 5, 'UD/1/2024', 'Projekt katalogu', 5000.0, '2024-02-01', '2024-02-01', NULL);
INSERT INTO KART_URL(X_I, X_I_HISTORII, X_IZastepca, R_DNIA, OD, DO, IL_DNI, IL_GODZ, EKWIWALENT, ODGODZ, DOGODZ, STATUS, L) VALUES
 (1, 11, 2, 0, '2024-07-01', '2024-07-12', 10, 4800, 0, NULL, NULL, 0, 0),
 (2, 12, NULL, 1, '2024-03-04', '2024-03-05', 2, 960, 0, NULL, NULL, 0, 0),
 (3, 13, NULL, 0, '2024-05-10', '2024-05-10', 0, 240, 1, '1899-12-30 08:00:00', '1899-12-30 12:00:00', 0, 0),
 (4, 11, NULL, 5, '2024-09-02', '2024-09-02', 1, 480, 0, NULL, NULL, 0, 0),
 (5, 12, NULL, 0, '2024-08-05', '2024-08-09', 5, 2400, 0, NULL, NULL, 0, 1),
 (6, 13, NULL, 0, '2024-10-01', '2024-10-02', 2, 960, 0, NULL, NULL, 1, 0),
 (7, 11, NULL, 0, '2023-12-27', '2023-12-29', 3, 1440, 0, NULL, NULL, 0, 0);
-- absence kinds are stored with the 100000 offset, as the service writes them
INSERT INTO OKRESHIS VALUES (5001, 14, 100003, '2024-04-15', '2024-04-16', 0), (5002, 16, 100000, '2023-02-01', '2023-02-28', 0),
 (5003, 12, 100005, '2024-06-10', '2024-06-11', 0);
INSERT INTO KARTAPR VALUES
 (1, 1, 2024, 5, '1/0 3/480 1/0 2/0 2/0 3/480 3/480 3/480 3/480 3/480 2/0 2/0 3/480 3/480 3/480 3/480 3/480 2/0 2/0 3/480 3/480 3/480 3/480 3/480 2/0 2/0 3/480 3/480 3/480 1/0 3/480'),
 (2, 2, 2024, 5, '1/0 3/480 1/0 2/0 2/0 3/480 3/480 3/480 3/480 3/480 2/0 2/0 3/480 3/480 3/480 3/480 3/480 2/0 2/0 3/480 3/480 3/480 3/480 3/480 2/0 2/0 3/480 3/480 3/480 1/0 3/480');
INSERT INTO HARMON VALUES (1, 1, 2, '2024-05-02 08:00:00', '2024-05-02 16:00:00');
INSERT INTO PARAMETRY VALUES ('ECP', 1), ('RemoteRCP', 1);
INSERT INTO LISTA VALUES (1, 'L/01/2024', 1, '2024-01-01', '2024-01-31', '2024-02-10', '2024-02-10'),
 (2, 'L/02/2024', 1, '2024-02-01', '2024-02-29', '2024-03-10', '2024-03-10'),
 (3, 'LC/01/2024', 2, '2024-01-01', '2024-01-31', '2024-02-05', '2024-02-05');
INSERT INTO NPOZLIST VALUES (1, 1, 1), (2, 1, 2), (3, 1, 3), (4, 2, 1), (5, 2, 2), (6, 3, 4);
-- employee 3 has the same component twice on one list (two equal entries, both paid)
INSERT INTO POZLSKL(X_I_POZL, X_I_SKL, WW) VALUES (1, 1, 7500.0), (1, 2, 500.0), (2, 1, 9200.0), (3, 1, 5600.0),
 (3, 3, 300.0), (3, 3, 300.0), (4, 1, 7500.0), (5, 1, 9200.0), (5, 2, 1000.0), (6, 1, 3200.0);
-- system positions: 1 gross, 2 net, 3 income tax advance
INSERT INTO POZLSYS(X_I_POZL, X_I_SYS, WW) VALUES (1, 1, 8000.0), (1, 2, 5790.12), (1, 3, 512.0), (2, 1, 9200.0),
 (2, 2, 6650.4), (3, 1, 5900.0), (3, 2, 4290.55), (4, 1, 7500.0), (4, 2, 5430.0), (5, 1, 10200.0),
 (5, 2, 7350.8), (6, 1, 3200.0), (6, 2, 2600.0);
