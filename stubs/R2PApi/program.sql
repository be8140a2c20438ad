-- Stand-in seed: the payroll program's own database (companies, users, dictionaries).
CREATE TABLE FIRMY(X_I INTEGER PRIMARY KEY, NIP, Nazwa);
INSERT INTO FIRMY VALUES (1, '525-100-20-30', 'Alfa Sp. z o.o.'), (2, '7791234567', 'Beta S.A.');
CREATE TABLE UZYTK(X_I INTEGER PRIMARY KEY, Login COLLATE NOCASE, Haslo);
INSERT INTO UZYTK VALUES (1, 'admin', 'admin'), (2, 'kadry', 'kadry1');
CREATE TABLE SKLADNIK(X_I INTEGER PRIMARY KEY, Nazwa);
INSERT INTO SKLADNIK VALUES (1, 'płaca zasadnicza'), (2, 'premia'), (3, 'dodatek stażowy'),
 (4, 'wynagrodzenie chorobowe'), (5, 'dodatek za nadgodziny 50%');
CREATE TABLE DEFLIST(X_I INTEGER PRIMARY KEY, Nazwa);
INSERT INTO DEFLIST VALUES (1, 'Lista płac - etaty'), (2, 'Lista płac - umowy cywilnoprawne');
CREATE TABLE Kraje(X_I INTEGER PRIMARY KEY, Nazwa);
INSERT INTO Kraje VALUES (1, 'Polska'), (2, 'Niemcy'), (3, 'Czechy');
