-- The SAP server's database for the SAP stand-in: two companies, each an attached schema named by
-- its CompanyDb, with users, the hosted marker, states (OCST) and some municipalities (OCNT).
ATTACH DATABASE ':memory:' AS SBODEMOBR;
ATTACH DATABASE ':memory:' AS SBOFILIAL;
CREATE TABLE SBODEMOBR.OUSR (USERID INTEGER PRIMARY KEY, USER_CODE TEXT, U_NAME TEXT);
CREATE TABLE SBODEMOBR."@IN_CCC" (Code TEXT, U_IsHosted TEXT);
CREATE TABLE SBODEMOBR.OCST (Code TEXT, Country TEXT, Name TEXT);
CREATE TABLE SBODEMOBR.OCNT (AbsId INTEGER PRIMARY KEY, Code TEXT, Name TEXT, State TEXT, Country TEXT, IbgeCode TEXT);
CREATE TABLE SBOFILIAL.OUSR AS SELECT * FROM SBODEMOBR.OUSR;
CREATE TABLE SBOFILIAL."@IN_CCC" AS SELECT * FROM SBODEMOBR."@IN_CCC";
CREATE TABLE SBOFILIAL.OCST AS SELECT * FROM SBODEMOBR.OCST;
CREATE TABLE SBOFILIAL.OCNT AS SELECT * FROM SBODEMOBR.OCNT;
INSERT INTO SBODEMOBR.OUSR VALUES (1, 'manager', 'Administrador'), (2, 'fiscal', 'Fiscal');
INSERT INTO SBOFILIAL.OUSR VALUES (1, 'manager', 'Administrador');
INSERT INTO SBODEMOBR."@IN_CCC" VALUES ('1', 'N');
INSERT INTO SBODEMOBR.OCST VALUES
 ('AC','BR','Acre'),('AL','BR','Alagoas'),('AP','BR','Amapá'),('AM','BR','Amazonas'),('BA','BR','Bahia'),('CE','BR','Ceará'),
 ('DF','BR','Distrito Federal'),('ES','BR','Espírito Santo'),('GO','BR','Goiás'),('MA','BR','Maranhão'),('MT','BR','Mato Grosso'),
 ('MS','BR','Mato Grosso do Sul'),('MG','BR','Minas Gerais'),('PA','BR','Pará'),('PB','BR','Paraíba'),('PR','BR','Paraná'),
 ('PE','BR','Pernambuco'),('PI','BR','Piauí'),('RJ','BR','Rio de Janeiro'),('RN','BR','Rio Grande do Norte'),
 ('RS','BR','Rio Grande do Sul'),('RO','BR','Rondônia'),('RR','BR','Roraima'),('SC','BR','Santa Catarina'),('SP','BR','São Paulo'),
 ('SE','BR','Sergipe'),('TO','BR','Tocantins'),('FL','US','Florida');
INSERT INTO SBOFILIAL.OCST SELECT * FROM SBODEMOBR.OCST;
INSERT INTO SBODEMOBR.OCNT (Code, Name, State, Country, IbgeCode) VALUES
 ('3550308','São Paulo','SP','BR','3550308'),('3509502','Campinas','SP','BR','3509502'),('3548500','Santos','SP','BR','3548500'),
 ('4314902','Porto Alegre','RS','BR','4314902'),('4304606','Canoas','RS','BR','4304606'),
 ('3304557','Rio de Janeiro','RJ','BR','3304557');
INSERT INTO SBOFILIAL.OCNT (Code, Name, State, Country, IbgeCode) VALUES
 ('3550308','São Paulo (Filial)','SP','BR','3550308'),('3552205','Sorocaba','SP','BR','3552205');
