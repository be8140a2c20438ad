-- Stand-in seed: data of company 2 (Beta, NIP 7791234567) in the payroll program.
INSERT INTO DZIAL VALUES (1, 'Zarząd'), (2, 'Biuro');
INSERT INTO DRZEWO VALUES (1, 1, NULL, NULL, NULL), (2, 2, 1, NULL, NULL);
INSERT INTO STANOW VALUES (1, 'Prezes'), (2, 'Księgowa');
INSERT INTO PRACOWN(X_I, Nazwisko, Imie, Identyfikator, login, X_IOddzial, X_IDzial, X_IPrzelozony) VALUES
 (1, 'Mazur', 'Ewa', 'B001', 'emazur', 1, 2, 2), (2, 'Krawczyk', 'Adam', 'B002', 'akrawczyk', 1, 0, 0);
INSERT INTO DANEOS(X_I, X_IPracownik, PESEL, Data_urodzenia, Plec) VALUES (1, 1, '92120566666', '1992-12-05', 0),
 (2, 2, '65050577777', '1965-05-05', 1);
INSERT INTO HISTORIA VALUES (1, 1, 'Podstawowy', 'ewa.mazur@beta.pl', '602200300'), (2, 2, 'Podstawowy', 'adam.krawczyk@beta.pl', NULL);
INSERT INTO URZPRAC VALUES (1, 1, 1435), (2, 2, 1435);
INSERT INTO ADRESY(X_I, X_IPracownik, M_Ulica, M_Miejscowosc) VALUES (1, 1, 'Ogrodowa 4', 'Gdańsk'), (2, 2, 'Morska 8', 'Gdynia');
INSERT INTO RACHUNKI VALUES (1, 1, NULL, NULL), (2, 2, NULL, NULL);
INSERT INTO UMPRACA(X_I, X_IPracownik, Numer, Od, OkresOd, OkresDo, Wymiar, Stanowisko, X_ISkl01, X_01Wyliczony) VALUES
 (1, 1, 'UP/1/2022', '2022-04-01', '2022-04-01', NULL, '1/1', 2, 1, 6800.0);
INSERT INTO UMWSPOLPRACY VALUES (1, 2, '2024-01-01', NULL);
INSERT INTO KART_URL(X_I, X_I_HISTORII, R_DNIA, OD, DO, IL_DNI, IL_GODZ) VALUES (1, 1, 0, '2024-08-12', '2024-08-16', 5, 2400);
INSERT INTO OKRESHIS VALUES (5001, 2, 100001, '2024-03-01', '2024-03-31', 0);
INSERT INTO PARAMETRY VALUES ('ECP', 1), ('RemoteRCP', 0);
INSERT INTO LISTA VALUES (1, 'L/01/2024', 1, '2024-01-01', '2024-01-31', '2024-02-10', '2024-02-10');
INSERT INTO NPOZLIST VALUES (1, 1, 1);
INSERT INTO POZLSKL(X_I_POZL, X_I_SKL, WW) VALUES (1, 1, 6800.0);
INSERT INTO POZLSYS(X_I_POZL, X_I_SYS, WW) VALUES (1, 1, 6800.0), (1, 2, 4950.3);
